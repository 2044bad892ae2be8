/*
 * A splat drawn in two stages. Phase 0 fills a circle from 0 to full through _FillAmount on the
 * circular material. On entering phase 1 it switches to the radial material, and during phases 1
 * and 2 it sweeps an arc of angle degrees. Each material swap first clears the property block, so
 * values from the previous material are not carried over.
 */
using UnityEngine;

public class RadialAttackSplat : Splat
{
    [SerializeField]
    Material radialFillMaterial;
    [SerializeField]
    Material circularFillMaterial;
    [SerializeField]
    float angle;

    public override void OnGive()
    {
        base.OnGive();
        sr.SetPropertyBlock(null);
        sr.material = circularFillMaterial;
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat("_FillAmount", 0);
        block.SetTexture("_MainTex", phaseSprites[0].texture);
        sr.SetPropertyBlock(block);
    }

    protected override void OnAdvancePhase()
    {
        base.OnAdvancePhase();
        if (PhaseIndex == 1)
        {
            sr.SetPropertyBlock(null);
            sr.material = radialFillMaterial;
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            // For example, an angle of 90 sets _Angle to 45.
            block.SetFloat("_Angle", (180 - angle) / 2);
            block.SetFloat("_Arc1", 360);
            block.SetTexture("_MainTex", phaseSprites[PhaseIndex].texture);
            sr.SetPropertyBlock(block);
        }
    }
    public override void PhaseUpdate(float current, float max)
    {
        switch (PhaseIndex)
        {
            case 0:
                MaterialPropertyBlock block = new MaterialPropertyBlock();
                // Reads the current block so the texture set earlier is kept and only the fill
                // changes.
                sr.GetPropertyBlock(block);
                block.SetFloat("_FillAmount", current / max);
                sr.SetPropertyBlock(block);
                break;
            case 1:
            // Phase 2 keeps the radial material from phase 1, since only index 1 swaps materials.
            case 2:
                MaterialPropertyBlock block2 = new MaterialPropertyBlock();
                sr.GetPropertyBlock(block2);
                // _Arc1 runs from 360 at the start to 360 minus angle at the end. For example,
                // with an angle of 90 at halfway it is 315.
                block2.SetFloat("_Arc1", 360 - angle * (current / max));
                sr.SetPropertyBlock(block2);
                break;
            default:
                break;
        }
    }
}
