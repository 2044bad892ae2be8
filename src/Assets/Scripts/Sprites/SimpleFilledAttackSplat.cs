/*
 * A splat whose sprite fills from 0 to 1 through _FillAmount as each phase progresses. Every phase
 * change restarts the fill at 0 with that phase's texture. Each update builds a fresh property
 * block holding both texture and fill, so nothing earlier is read back.
 */
using UnityEngine;

public class SimpleFilledAttackSplat : Splat
{

    public override void OnGive()
    {
        base.OnGive();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat("_FillAmount", 0);
        block.SetTexture("_MainTex", phaseSprites[0].texture);
        sr.SetPropertyBlock(block);
    }

    protected override void OnAdvancePhase()
    {
        base.OnAdvancePhase();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat("_FillAmount", 0);
        block.SetTexture("_MainTex", phaseSprites[PhaseIndex].texture);
        sr.SetPropertyBlock(block);
    }
    public override void PhaseUpdate(float current, float max)
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat("_FillAmount", current / max);
        block.SetTexture("_MainTex", phaseSprites[PhaseIndex].texture);
        sr.SetPropertyBlock(block);
    }
}
