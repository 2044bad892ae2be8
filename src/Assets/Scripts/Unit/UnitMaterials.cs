using UnityEngine;

//swaps a unit's look between the player's and the AI's (by AI difficulty)
public class UnitMaterials : MonoBehaviour
{
    [SerializeField] private Renderer[] renderers;
    [SerializeField] private Material playerMaterial;
    [SerializeField] private Material[] aiMaterials;

    public void SetPlayerMaterial()
    {
        SetMaterial(playerMaterial);
    }

    public void SetAIMaterial(int difficulty)
    {
        SetMaterial(aiMaterials[Mathf.Clamp(difficulty, 0, aiMaterials.Length - 1)]);
    }

    private void SetMaterial(Material material)
    {
        foreach (Renderer r in renderers)
        {
            r.sharedMaterial = material;
        }
    }
}
