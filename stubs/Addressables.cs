// Stand-in for Unity's Addressables: it serves the one game asset that the plugin loads.
using System;
using System.Collections.Generic;

namespace UnityEngine.AddressableAssets;

public struct AsyncOperationHandle<T>
{
    internal T result;
    /// <summary>
    /// The result is ready at once here, whereas Unity's handle may still be loading until
    /// WaitForCompletion blocks.
    /// </summary>
    public T WaitForCompletion() => result;
}

public static class Addressables
{
    static GameObject beam;

    public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
    {
        if (!"Assets/Prefabs/Unused/BeamgunBeam.prefab".Equals(key))
            throw new InvalidOperationException("InvalidKeyException: no asset for key " + key);
        if (beam == null)
        {
            beam = new GameObject("BeamgunBeam", true);
            var component = beam.AddComponent<BeamgunBeam>();
            component.line = beam.AddComponent<LineRenderer>();
            component.hitParticle = new GameObject("HitParticle", true);
            component.hitParticle.transform.parent = beam.transform;
        }
        return new AsyncOperationHandle<T> { result = (T)(object)beam };
    }
}
