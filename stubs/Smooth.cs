// Plain stand-in for Smooth Sync (namespace Smooth), written for this project so that the game's
// scripts build and run outside Unity. It is not that library: in one process there is nothing to
// smooth, so the component does nothing; the scripts only find it and switch it off.
namespace Smooth
{
    public class SmoothSyncMirror : Mirror.NetworkBehaviour
    {
    }
}
