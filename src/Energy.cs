/*
 * Tracks a player's stamina, which starts at MaxEnergy, regenerates at EnergyMultiplier per second
 * and is spent by throwing and sprinting. Only the local player or an AI runs regeneration.
 * Draining to zero through Sprint blocks sprinting until ResetSprint runs five seconds later; for
 * an AI, ResetSprint keeps retrying every second until energy reaches 95.
 */
using UnityEngine;

public class Energy : MonoBehaviour
{
    private Player player;
    [field: SerializeField] public float PlayersEnergy { get; private set; } = 0; // Current value
    [field: SerializeField] public float MaxEnergy { get; private set; } = 0;
    [field: SerializeField] public float EnergyMultiplier { get; private set; }
    [field: SerializeField] public bool CanSprint { get; private set; } = false;

    private void Start()
    {
        CanSprint = true;
        player = GetComponent<Player>();
        // Energy is filled from MaxEnergy here, so SetEnergy must run before Start for the pool to
        // begin full.
        PlayersEnergy = MaxEnergy;  
    }

    public void SetEnergy(float value)
    {
        MaxEnergy = value;
    }
    public void SetEngeryMultiplier(float value)
    {
        EnergyMultiplier = value;
    }

    void Update()
    {
        if (player == null) { return; }

        if (!player.isLocalPlayer && player.IsAI == false) { return; }

        ManagerEnergy();
    }

    void ManagerEnergy()
    {
        // Regeneration stops at exactly MaxEnergy; an overshoot from the last tick is clamped on
        // the next frame.
        if (PlayersEnergy == MaxEnergy)
        {
            return;
        }

        if (PlayersEnergy > MaxEnergy)
        {
            PlayersEnergy = MaxEnergy;
            return;
        }

        PlayersEnergy += Time.deltaTime * EnergyMultiplier;
    }

    public void UseEnergy(float throwPercentage, float itemsEngeryCost)
    {
        float newThrowPercentage = throwPercentage * 100; // Makes it easir for me to work with in my head idk
        // Cost scales with the throw fraction times 100: a 0.5 throw with a cost of 0.2 removes 10
        // energy, and the result never goes below 0.
        float eCost = itemsEngeryCost * newThrowPercentage;

        PlayersEnergy -= eCost;

        if (PlayersEnergy < 0) { PlayersEnergy = 0;  }
    }

    public void Sprint(float value)
    {
        if (CanSprint == false) { return; }

        // Sprint draws nothing while the puppet is not in the Puppet state or the animator is
        // outside the "Grounded Directional" state on layer 0.
        if (player.puppet.state != RootMotion.Dynamics.BehaviourPuppet.State.Puppet) { return; } // Cant run when ragdolled
       
       if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))
            { return; }

        PlayersEnergy -= value;

        if (PlayersEnergy <= 0)
        {
            CanSprint = false;
            PlayersEnergy = 0;
            CancelInvoke("ResetSprint");
            Invoke("ResetSprint", 5);
        }
    }

    void ResetSprint()
    {
        if(player != null && player.IsAI) 
        {
            if(PlayersEnergy < 95)
            {
                CancelInvoke("ResetSprint");
                Invoke("ResetSprint", 1);
                return;
            }
        }

        CanSprint = true;
    }
}
