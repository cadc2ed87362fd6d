// Plain stand-in for GPU Instancer (namespace GPUInstancer), written for this project so that the
// game's scripts build and run outside Unity. It is not that library: the managers draw nothing and
// only store the camera they are given.
using UnityEngine;

namespace GPUInstancer
{
    public abstract class GPUInstancerManager : MonoBehaviour
    {
        /// <summary>The camera SetCamera last set.</summary>
        Camera cullingCamera;

        public void SetCamera(Camera camera) => cullingCamera = camera;
    }

    public class GPUInstancerPrefabManager : GPUInstancerManager
    {
    }

    public class GPUInstancerDetailManager : GPUInstancerManager
    {
    }

    public class GPUInstancerTreeManager : GPUInstancerManager
    {
    }
}
