using UnityEngine;

public class PooledObject : MonoBehaviour
{
    //Inactive means free: the pool hands it out again
    public void Recycle()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        gameObject.SetActive(false);
        OnRecycle();
    }

    public virtual void OnGive()
    {
    }

    public virtual void OnRecycle()
    {
    }
}
