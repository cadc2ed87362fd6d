/*
 * Handles a task item the player interacts with. OnInteract finishes at once for dementia or
 * one-time objects. Otherwise each call drains a timer and shows a camera-facing progress bar and
 * audio until the timer runs out. On finishing, the object is hidden locally and CmdOnInteract
 * runs on the server, which finds the player and object through GameManager and completes either
 * the dementia task or the object's TaskParent. RpcDisableTaskObject then plays the sound and
 * hides the object on every client. OnEnableTaskObject and OnDisableTaskObject switch the collider
 * and the particle effect together.
 */
using Mirror;
using UnityEngine;

public class TaskObject : NetworkBehaviour, ITaskObject
{
    [field: SerializeField] public TaskType TaskType { get; private set; }
    [field: SerializeField] public bool OneTimeUse { get; set; }
    public Transform Tr { get; private set; }
    public Task TaskParent { get; set; }

    [field: SerializeField] public bool IsDementia { get; set; }

    public ParticleSystem p;

    /// <summary>
    /// Starts at maxTimer and drops by the frame time on each timed OnInteract call, so the task
    /// only finishes after that many seconds' worth of calls. It is only reset in Start, so
    /// progress is kept when the player stops interacting.
    /// </summary>
    protected float timer;
    public float maxTimer;

    public GameObject ui;

    protected Transform playerCam;

    public string audioSound;

    AudioSource audioSource;

    protected virtual void Start()
    {
        timer = maxTimer;
        Tr = GetComponent<Transform>();
        // Registered under its netId string, while the command and RPC below look the object up
        // again by the name passed to them.
        RegisterTaskObject();
        audioSource = GetComponentInChildren<AudioSource>();
    }

    public void SetTaskParent(Task _taskParent)
    {
        TaskParent = _taskParent;
    }

    public void RegisterTaskObject()
    {
        GameManager.RegisterTaskObject(GetComponent<NetworkIdentity>().netId.ToString(), this);
    }

    public virtual void OnInteract(string playerID)
    {
        // Dementia and one-time objects finish on the first call: the collider is turned off and
        // the object hidden locally, then the server is asked to complete the task.
        if (IsDementia)
        {
            GetComponent<Collider>().enabled = false;
            gameObject.SetActive(false);
            CmdOnInteract(playerID, name);
            return;
        }

        if (OneTimeUse)
        {
            GetComponent<Collider>().enabled = false;
            gameObject.SetActive(false);
            CmdOnInteract(playerID, name);
            return;
        }
        else//ui stuff here v
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                GetComponent<Collider>().enabled = false;
                gameObject.SetActive(false);
                CmdOnInteract(playerID, name);
                return;
            }
            else
            {
                if (playerCam == null)
                {
                    Player lp = GameManager.GetLocalPlayer();
                    if (lp != null)
                    {
                        playerCam = lp.cam.transform;
                    }
                }
                else
                {
                    ui.transform.LookAt(playerCam);
                    // LookAt aims the UI's forward at the camera, and negating it turns the UI
                    // around so its front side faces the viewer.
                    ui.transform.forward *= -1;
                }

                ui.gameObject.SetActive(true);
                Transform t = ui.transform.Find("TaskProgressBar");
                // The bar width is the remaining fraction. For example, timer 1.5 with maxTimer 3
                // gives scale 0.5, shrinking to 0 as the task nears completion.
                float x = timer / maxTimer;
                t.transform.localScale = new Vector3(x, t.transform.localScale.y, t.transform.localScale.z);

                // Each call pushes the hide back to one second after the latest interaction, so
                // the bar and sound stay on while interact is held and stop a second after it
                // ends.
                CancelInvoke("ResetUI");
                Invoke("ResetUI", 1);

                CancelInvoke("ResetAudio");
                Invoke("ResetAudio", 1);
                if(audioSource != null)
                {
                    if (!audioSource.isPlaying)
                    {
                        audioSource.Play();
                    }
                }
            }
        }
    }

    void ResetAudio()
    {
        if (audioSource != null)
        {
            audioSource.Stop();
        }
    }

    void ResetUI()
    {
        ui.gameObject.SetActive(false);
    }

    [Command(requiresAuthority = false)]
    protected virtual void CmdOnInteract(string playerID, string itemID)
    {
        //complete task checks for wherever its necessary, 
        //this here is just important for the tasks that require them to pick up objects first e.g pill bottles
        Player interactingPlayer = GameManager.GetPlayer(playerID);
        ITaskObject taskObject = GameManager.GetTaskObject(itemID);
        if (taskObject == null || interactingPlayer == null)
        {
            return;
        }

        if (taskObject.IsDementia)
        {
            TaskManager.instance.CompleteDementiaTask();
            RpcDisableTaskObject(itemID);
            return;
        }

        TaskObject tObj = taskObject.Tr.GetComponent<TaskObject>();
        tObj.TaskParent.CompleteTask();
        RpcDisableTaskObject(itemID);
    }

    [ClientRpc]
    protected virtual void RpcDisableTaskObject(string itemID)
    {
        ITaskObject taskObject = GameManager.GetTaskObject(itemID);
        if(taskObject == null)
        {
            return;
        }

        if(audioSound != "")
        {
            GenericAudioPlayer.instance.PlayAudioAtPosition(taskObject.Tr.position, audioSound);
        }

        taskObject.Tr.gameObject.SetActive(false);
    }

    public virtual void OnEnableTaskObject()
    {
        // Unity's overloaded equality returns true here once the component has been destroyed,
        // which stops a destroyed object's collider and particles from being touched.
        if(this == null)
        {
            return;
        }

        Collider c = GetComponent<Collider>();
        if (p != null)
        {
            p.gameObject.SetActive(true);
        }
        if (c != null)
        {
            c.enabled = true;
        }
    }

    public virtual void OnDisableTaskObject()
    {
        if(this == null)
        {
            return;
        }

        Collider c = GetComponent<Collider>();
        if (p != null)
        {
            p.gameObject.SetActive(false);
        }
        if (c != null)
        {
            c.enabled = false;
        }
    }
}
