/*
 * Lets a scene object count toward a break task, either through its BreakableEnvironment break
 * event or, for cars, through collisions. Breaking stays off until Level5Controller raises
 * onActivateBreakables. The server reports breaks to Level5Controller. A car hit also triggers a
 * network call that sets off the alarm on every client's matching car and speeds up the police
 * response.
 */
using UnityEngine;
using Mirror;

public class AlarmTaskObject : NetworkBehaviour 
{
    public bool isCar;
    /// <summary>
    /// Makes each object report its break at most once.
    /// </summary>
    private bool isBroken;
    private BreakableEnvironment b;
    public GameObject particle;

    protected void Start()
    {
        b = GetComponent<BreakableEnvironment>();
        if (b == null)
        {
            return;
        }
        b.onBreakEvent.AddListener(OnBreak);
        // Keeps the object unbreakable until the level controller enables breakables.
        b.CanBreak = false;
        Level5Controller.instance.onActivateBreakables.AddListener(OnEnableBreakables);
    }

    public void OnEnableBreakables()
    {
        if (b != null)
        {
            b.CanBreak = true;
        }
    }

    public void OnBreak()
    {
        if (isBroken)
        {
            return;
        }
        isBroken = true;
        if (isServer)
        {
            Level5Controller.instance.OnBreakObject();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!isServer)
        {
            return;
        }
        // Cars count any server-side collision as a break.
        if (isCar && !isBroken)
        {
            Level5Controller.instance.OnBreakObject();
            CmdSetCarAlarm(this.name);
        }
    }

    [Command(requiresAuthority = false)]
    void CmdSetCarAlarm(string carType) {
        RpcSetCarAlarm(carType);
    }

    [ClientRpc]
    void RpcSetCarAlarm(string carType)
    {
        // Cars are matched by object name across all instances. An already-broken match returns
        // early, which skips the police response below.
        foreach(AlarmTaskObject o in FindObjectsOfType<AlarmTaskObject>())
        {
            if(o != null && o.name == carType)
            {
                if(o.isBroken == false)
                {
                    o.particle.gameObject.SetActive(false);
                    o.GetComponent<AudioSource>().Play();
                    o.isBroken = true;
                }
                else
                {
                    return;
                }
            }
        }
        // Each ETA cut takes 20 off copsETA before the timer is resent.
        if (isServer)
        {
            Level5Controller.instance.CmdCopsRespond();
            Level5Controller.instance.copsETA -= 20f;
            Level5Controller.instance.CmdUpdateTimer();
        }
            
}
}
