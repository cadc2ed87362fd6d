/*
 * Sets up each player object when it starts, splitting local from remote players. For players this
 * client doesn't own, it turns off the movement and animation scripts, makes the body kinematic
 * and hides the camera and UI canvas. For the local player, it points the GPU instancer managers
 * and the third-person controller at this player's camera.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LocalScriptsHandler : NetworkBehaviour
{
    Player player;

    private void Start() {
        SpawnIn();
    }

    
     public void SpawnIn() {
         player = GetComponent<Player>();

        if (!isLocalPlayer) {
            player.CharacterMeleeDemo.GetComponentInChildren<RootMotion.Demos.CharacterAnimationMeleeDemo>().enabled = false;    
            player.CharacterMeleeDemo.enabled = false;
            player.UCTP.enabled = false;
            // Kinematic, so local physics no longer moves a remote player's body.
            player.CharacterMeleeDemo.GetComponent<Rigidbody>().isKinematic = true;


            player.UCTP.IsLocalPlayer = false;
            player.cam.gameObject.SetActive(false);   
            player.transform.Find("Canvas").gameObject.SetActive(false);
        } else {
            // The prefab and detail managers must exist in the scene, because their results are
            // used without the null check the tree manager gets.
            FindObjectOfType<GPUInstancer.GPUInstancerPrefabManager>().SetCamera(player.cam);
            FindObjectOfType<GPUInstancer.GPUInstancerDetailManager>().SetCamera(player.cam);


            GPUInstancer.GPUInstancerTreeManager treeManager = FindObjectOfType<GPUInstancer.GPUInstancerTreeManager>();

            if(treeManager != null)
                treeManager.SetCamera(player.cam);

            player.UCTP.IsLocalPlayer = true;          
            player.UCTP.cam = player.cam.transform; 
        }
    }
}
