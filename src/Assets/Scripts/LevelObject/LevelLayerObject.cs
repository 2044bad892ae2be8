/*
 * Level objects carry their grid key and a loaded-for-play flag. OnFirstTimeLoadForPlay runs only
 * on the first LoadForPlay, while OnLoadForPlay runs on every call; UnloadForPlay just clears the
 * flag.
 */
using UnityEngine;

public class LevelLayerObject : PooledObject
{
    public Vector3Int key;
    public bool LoadedForPlay { get; private set; }
    private bool loadedOnce;

    public virtual void LoadForPlay()
    {
        if (!loadedOnce)
        {
            loadedOnce = true;
            OnFirstTimeLoadForPlay();
        }
        LoadedForPlay = true;
        OnLoadForPlay();
    }

    protected virtual void OnFirstTimeLoadForPlay()
    {
    }

    protected virtual void OnLoadForPlay()
    {
    }

    public virtual void UnloadForPlay()
    {
        LoadedForPlay = false;
    }
}
