/*
 * Fires a taser or a mace, depending on the isTaser and isMace flags, for both players and AI. A
 * taser shot spends one ammo and raycasts toward a target point or along a direction. If it hits
 * another player it can see, it requests the Tased effect and loops the clip for 5 s; otherwise it
 * plays the clip once. A mace shot starts a 3 s spray driven by FixedUpdate, which scans every 0.1
 * s for a Toddler in range and requests the Maced effect. Both weapons show the particle system
 * while firing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShootableItem : ThrowableObject
{
    /// <summary>
    /// The AudioSource is looked up on first use and cached afterwards.
    /// </summary>
    public AudioSource AudioSource
    {
        get
        {
            if (_audioSource == null) _audioSource = GetComponent<AudioSource>();
            return _audioSource;
        }
    }
    public float ammo;
    public bool isTaser, isMace;
    public LayerMask shootingLayer;
    public Transform fireTR;
    public ParticleSystem _particleSystem;
    protected bool isSpraying;
    protected float sprayTime, scanRate;
    public float sprayRange;
    public AudioClip clip;
    private AudioSource _audioSource;

    public override void ShootHoldableItem(string playerID, Vector3 pos)
    {
        if (GameManager.GetPlayer(playerID) == null) return;
        if (isTaser)
        {
            ShootTaser(playerID, pos);
        }
        else if (isMace)
        {
            ShootMace();
        }
    }

    void ShootTaser(string playerID, Vector3 pos)
    {
        if (ammo <= 0) return;
        ammo--;
        Player p = GameManager.GetPlayer(playerID);
        if (p == null) return;
        // Scaling by 100 does not change the direction; the cast below reaches 10000 units.
        Vector3 dir = (pos - fireTR.position) * 100;
        Ray ray = new Ray(fireTR.position, dir.normalized);
        RaycastHit[] hits = Physics.RaycastAll(ray.origin, dir, 10000f, shootingLayer);
        string newPlayerID = "";
        // The first returned hit on a Player-tagged root other than the holder's root is taken.
        // RaycastAll does not guarantee its hits are ordered by distance.
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].transform.root.tag == "Player" && hits[i].transform.root.name != Tr.root.name)
            {
                newPlayerID = hits[i].transform.root.name;
                break;
            }
        }
        _particleSystem.gameObject.SetActive(true);
        _particleSystem.transform.position = fireTR.position;
        _particleSystem.transform.forward = (pos - ray.origin);
        
        CancelInvoke("DisableParticle");
        // The muzzle flash is switched off 0.2 s later; a new shot restarts that timer.
        Invoke("DisableParticle", 0.2f);

        bool playSound = false;
        Player hitPlayer = GameManager.GetPlayer(newPlayerID);
        if (hitPlayer != null)
        {
            // Casts the same ray again up to 100 units and needs its first hit to be a player
            // root, so cover in front blocks the effect.
            if (IsPlayerVisible(ray))
            {
                playSound = true;
                hitPlayer.CmdSetPlayerEffect(hitPlayer.name, "Tased");
            }
        }
        if (playSound)
        {
            AudioSource.loop = true;
            AudioSource.clip = clip;
            AudioSource.Play();
            CancelInvoke("DelayTaserSound");
            // A hit loops the clip, and DelayTaserSound stops it 5 s after the latest hit.
            Invoke("DelayTaserSound", 5);
        }
        else
        {
            AudioSource.loop = false;
            AudioSource.PlayOneShot(clip);
        }
    }
    void DelayTaserSound()
    {
        AudioSource.Stop();
    }

    /// <summary>
    /// Each spray costs one ammo, however many ticks it lasts.
    /// </summary>
    void ShootMace()
    {
        if (ammo <= 0) return;
        isSpraying = true;
        sprayTime = 3;
        ammo--;

    }

    void FixedUpdate()
    {
        if (isMace)
        {
            HandleMaceSpray();
        }
    }

    /// <summary>
    /// Each step of a spray counts down both sprayTime and scanRate. Because scanRate starts at
    /// zero, the first scan happens at once, so a 3 s spray scans about 30 times. Once the spray
    /// stops, the sound and particles are switched off.
    /// </summary>
    void HandleMaceSpray()
    {
        if (isSpraying)
        {
            if (!AudioSource.isPlaying)
            {
                AudioSource.loop = true;
                AudioSource.PlayOneShot(clip);
            }

            sprayTime -= Time.deltaTime;
            scanRate -= Time.deltaTime;
            if (scanRate <= 0)
            {
                scanRate = 0.1f;
                Player player = GetPlayer();
                if (player != null)
                {
                    if (player.PlayerType == TaskType.Toddler)
                    {
                        player.CmdSetPlayerEffect(player.name, "Maced");
                    }
                }
            }
            if (!_particleSystem.gameObject.activeInHierarchy)
            {
                _particleSystem.gameObject.SetActive(true);
            }
            if (sprayTime <= 0)
            {
                isSpraying = false;
            }
        }
        else
        {
            if (AudioSource.isPlaying)
            {
                AudioSource.Stop();
            }
            if (_particleSystem.gameObject.activeInHierarchy)
            {
                _particleSystem.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the first other player whose body is within sprayRange of the nozzle, whose forward
    /// points roughly opposite the holder's, and whose hips are visible. Example: opposite forwards
    /// give a dot of -1 and pass; the same forward gives 1 and is skipped.
    /// </summary>
    Player GetPlayer()
    {
        Player holder = GameManager.GetPlayer(Tr.root.name);

        if (holder == null) return null;
        foreach (KeyValuePair<string, Player> pl in GameManager.playersList)
        {
            if (pl.Value != null)
            {
                if (pl.Value.name == holder.name) continue;
                if (Vector3.Distance(pl.Value.CharacterMeleeDemo.transform.position, fireTR.position) <= sprayRange)
                {
                    float dot = Vector3.Dot(holder.CharacterMeleeDemo.transform.forward, pl.Value.CharacterMeleeDemo.transform.forward);
                    if (dot > -0.1f)
                    {
                        continue;
                    }
                    Ray ray = new Ray(fireTR.position, pl.Value.Hips.position - fireTR.position);
                    bool isVisible = IsPlayerVisible(ray);
                    if (isVisible)
                    {
                        return pl.Value;
                    }
                }
            }
        }
        return null;
    }

    public bool IsPlayerVisible(Ray ray)
    {
        bool foundPlayer = false;
        RaycastHit hit;
        // The length of the direction does not matter; the distance limit is the 100 argument.
        if (Physics.Raycast(ray.origin, ray.direction * 100, out hit, 100, shootingLayer))
        {
            if (hit.transform.root.tag == "Player")
            {
                foundPlayer = true;
            }
        }
        return foundPlayer;
    }

    private void DisableParticle()
    {
        _particleSystem.gameObject.SetActive(false);
    }
    /// <summary>
    /// AI variant that aims along a given direction instead of at a target point.
    /// </summary>
    public void AIShootHoldableItem(string playerID, Vector3 dir)
    {
        if (GameManager.GetPlayer(playerID) == null) return;
        if (isTaser)
        {
            AIShootTaser(playerID, dir);
        }
        else if (isMace)
        {
            ShootMace();
        }
    }

    void AIShootTaser(string playerID, Vector3 dir)
    {
        if (ammo <= 0) return;
        ammo--;
        Player p = GameManager.GetPlayer(playerID);
        if (p == null) return;
        Ray ray = new Ray(fireTR.position, dir);
        // This cast is limited to 100 units, compared with 10000 for player shots.
        RaycastHit[] hits = Physics.RaycastAll(ray.origin, dir, 100, shootingLayer);
        string newPlayerID = "";
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].transform.root.tag == "Player" && hits[i].transform.root.name != Tr.root.name)
            {
                newPlayerID = hits[i].transform.root.name;
                break;
            }
        }
        _particleSystem.gameObject.SetActive(true);
        _particleSystem.transform.position = fireTR.position;
        _particleSystem.transform.forward = dir;
        CancelInvoke("DisableParticle");
        Invoke("DisableParticle", 0.2f);
        bool playSound = false;
        Player hitPlayer = GameManager.GetPlayer(newPlayerID);
        if (hitPlayer != null)
        {
            if (IsPlayerVisible(ray))
            {
                playSound = true;
                hitPlayer.CmdSetPlayerEffect(hitPlayer.name, "Tased");
            }
        }
        if (playSound)
        {
            AudioSource.loop = true;
            AudioSource.clip = clip;
            AudioSource.Play();
            CancelInvoke("DelayTaserSound");
            Invoke("DelayTaserSound", 5);
        }
        else
        {
            AudioSource.loop = false;
            AudioSource.PlayOneShot(clip);
        }
    }
}
