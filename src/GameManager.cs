/*
 * Keeps static registries of players and networked scene objects, keyed by strings built from a
 * type prefix plus an ID. Each Register method builds the key, adds the entry and renames the
 * object's transform to that key. The Get methods then look it up by the full key. OnGameReplay
 * ends a round: every player drops what they hold, the server despawns all registered objects, and
 * every peer empties the object registries.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : NetworkBehaviour
{

    public static GameManager instance;


    /// <summary>
    /// The singleton instance is what OnGameReplay reads to check isServer, so a GameManager must
    /// exist before that call.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
            Destroy(this);
    }

    /// <summary>
    /// These dictionaries are static, so they outlive any GameManager instance and keep their
    /// entries until they are cleared explicitly.
    /// </summary>
    public static Dictionary<string, Player> playersList = new Dictionary<string, Player>();
    public static Dictionary<string, IHoldable> holdables = new Dictionary<string, IHoldable>();
    public static Dictionary<string, IOpenable> openables = new Dictionary<string, IOpenable>();
    public static Dictionary<string, ITaskObject> taskObjects = new Dictionary<string, ITaskObject>();
    public static Dictionary<string, IBuffObject> buffObjects = new Dictionary<string, IBuffObject>();
    public static Dictionary<string, BreakableEnvironment> breakableEnvi = new Dictionary<string, BreakableEnvironment>();
    public static Dictionary<string, HauntedDoll> dolls = new Dictionary<string, HauntedDoll>();

    public static void OnGameReplay()
    {
        // Held objects are dropped before anything is despawned, so no player is left holding a
        // destroyed object.
        foreach (KeyValuePair<string, Player> P in playersList)
        {
            P.Value.HoldableItemManager.DropHeldObject();
        }

        //destroys all stuff
        if (instance.isServer)
        {
            // Only the server despawns objects through NetworkServer.Destroy; clients skip this
            // and just clear their dictionaries below.
            foreach (KeyValuePair<string, IHoldable> holdable in holdables)
            {
                // Entries whose value is null are skipped rather than passed to
                // NetworkServer.Destroy.
                if(holdable.Value != null && holdable.Value.Tr != null)
                {
                    NetworkServer.Destroy(holdable.Value.Tr.gameObject);
                }
            }

            foreach (KeyValuePair<string, IOpenable> openable in openables)
            {
                if (openable.Value != null && openable.Value.Tr != null)
                {
                    NetworkServer.Destroy(openable.Value.Tr.gameObject);
                }
            }
            foreach (KeyValuePair<string, ITaskObject> taskObject in taskObjects)
            {
                if(taskObject.Value != null && taskObject.Value.Tr != null)
                {
                    NetworkServer.Destroy(taskObject.Value.Tr.gameObject);
                }
            }
            
            foreach (KeyValuePair<string, IBuffObject> buffObject in buffObjects)
            {
                if (buffObject.Value != null && buffObject.Value.Tr != null)
                {
                    NetworkServer.Destroy(buffObject.Value.Tr.gameObject);
                }
            }

            foreach (KeyValuePair<string, BreakableEnvironment> breakableEnvis in breakableEnvi)
            {
                if(breakableEnvis.Value != null)
                {
                    NetworkServer.Destroy(breakableEnvis.Value.gameObject);
                }
            }

            foreach (KeyValuePair<string, HauntedDoll> doll in dolls)
            {
                if(doll.Value != null)
                {
                    NetworkServer.Destroy(doll.Value.gameObject);
                }
            }
        }

        // Clearing runs on every peer, server or not; playersList is not cleared here.
        dolls.Clear();
        holdables.Clear();
        openables.Clear();
        taskObjects.Clear();
        buffObjects.Clear();
        breakableEnvi.Clear();
    }

   
    #region Registering
        public static void RegisterPlayer(string playerID, Player player)
        {
            // For playerID "3" the key is "Player 3"; Dictionary.Add throws ArgumentException if
            // that key is already present.
            string playerKey = "Player " + playerID;
            playersList.Add(playerKey, player);
            // The transform, its root and PM all take the key as their name, so an object's name
            // matches its dictionary key.
            player.transform.name = playerKey;
            player.transform.root.name = playerKey;
            player.PM.name = playerKey; 
        }

        public static void UnregisterPlayer(string playerID)
        {
            // Removes by the exact string given; an absent key is ignored, since Dictionary.Remove
            // just returns false.
            playersList.Remove(playerID);
        }
       
        public static Player GetPlayer(string playerID)
        {
            // The literal "Null" is treated as no reference, and IsNullOrEmpty also stops a null
            // key reaching ContainsKey, which would throw.
            if (playerID == "Null")
                return null;

            if (string.IsNullOrEmpty(playerID))
                return null;

            if (playersList.ContainsKey(playerID))
            {
                // Lookups need the full prefixed key, such as "Player 3", not the raw ID.
                return playersList[playerID];
            }
            else
            {
                return null;
            }
        }

        public static Player GetLocalPlayer()
        {
            foreach (KeyValuePair<string, Player> player in playersList)
            {
                // Returns the first local player met in enumeration order, or null when none is
                // registered, for example after RpcLeaveGame clears playersList.
                if (player.Value.isLocalPlayer)
                {
                    return player.Value;
                }
            }
            return null;
        }

        public static Player GetClosestPlayer(Vector3 pos)
        {
            // The search starts at 10000, so players 10000 units or farther away are never chosen.
            // Because the comparison is strict, the first of two equal distances wins; distances
            // 12 and 5 yield the player at 5.
            float lastDist = 10000;
            Player closestPlayer = null;
            foreach (KeyValuePair<string, Player> player in playersList)
            {
                Transform playerPos = player.Value.CharacterMeleeDemo.transform;
                float currDist = Vector3.Distance(pos, playerPos.position);
                if (currDist < lastDist)
                {
                    lastDist = currDist;
                    closestPlayer = player.Value;
                }
            }

            return closestPlayer;



        }

        public static Player GetClosestToddlerAtPosition(Vector3 pos)
        {
            float lastDist = 10000;
            Player closestPlayer = null;
            foreach (KeyValuePair<string, Player> player in playersList)
            {
                // Same search as GetClosestPlayer, restricted to players whose PlayerType is
                // Toddler; returns null when none qualifies.
                if (player.Value.PlayerType == TaskType.Toddler)
                {
                    Transform playerPos = player.Value.CharacterMeleeDemo.transform;
                    float currDist = Vector3.Distance(pos, playerPos.position);
                    if (currDist < lastDist)
                    {
                        lastDist = currDist;
                        closestPlayer = player.Value;
                    }
                }
            }

            return closestPlayer;



        }

        public static void RegisterDoll(string dollID, HauntedDoll doll)
        {
            // Dolls use the "Doll " prefix, so dollID "2" is stored under "Doll 2".
            string dollKey = "Doll " + dollID;
            dolls.Add(dollKey, doll);
            doll.transform.name = dollKey;
        }

        public static void UnregisterDoll(string dollID)
        {
            dolls.Remove(dollID);
        }

        public static HauntedDoll GetDoll(string dollID)
        {
            if (dollID == "Null")
                return null;

            if (string.IsNullOrEmpty(dollID))
                return null;

            if (dolls.ContainsKey(dollID))
            {
                return dolls[dollID];
            }
            else
            {
                return null;
            }
        }

        public static void RegisterHoldable(string holdableID, IHoldable holdable)
        {
            // Items are keyed as "HoldableItem " plus the ID, and Tr is renamed to that key.
            string holdableKey = "HoldableItem " + holdableID;
            holdables.Add(holdableKey, holdable);
            holdable.Tr.name = holdableKey;

        }

        public static void UnregisterHoldable(string itemID)
        {
            holdables.Remove(itemID);
        }

        public static IHoldable GetHoldableItem(string itemID)
        {
            if (itemID == "Null")
                return null;

            if (string.IsNullOrEmpty(itemID))
                return null;


            if (holdables.ContainsKey(itemID))
            {
                return holdables[itemID];

            }
            else
            {
                return null;
            }
        }

        //IOPENABLE
        public static void RegisterOpenable(string openableID, IOpenable openable)
        {
            // Keyed as "OpenableItem " plus the ID; a duplicate key throws from Add.
            string openableKey = "OpenableItem " + openableID;
            openables.Add(openableKey, openable);
            openable.Tr.name = openableKey;

        }

        public static void UnregisterOpenable(string itemID)
        {
           openables.Remove(itemID);
        }

        public static IOpenable GetOpenableItem(string itemID)
        {
            if (itemID == "Null")
                return null;

            if (string.IsNullOrEmpty(itemID))
                return null;


            if (openables.ContainsKey(itemID))
            {
                return openables[itemID];

            }
            else
            {
                return null;
            }
        }

        //ITASK INTERACTABLE

        public static void RegisterTaskObject(string taskObjID, ITaskObject taskObject)
        {
            // Keyed as "TaskObject " plus the ID.
            string taskObjectKey = "TaskObject " + taskObjID;
            taskObjects.Add(taskObjectKey, taskObject);
            taskObject.Tr.name = taskObjectKey;

        }

        public static void UnregisterTaskObject(string itemID)
        {
            taskObjects.Remove(itemID);
        }

        public static ITaskObject GetTaskObject(string itemID)
        {
            if (itemID == "Null")
                return null;

            if (string.IsNullOrEmpty(itemID))
                return null;
            
            if (taskObjects.ContainsKey(itemID))
            {
                return taskObjects[itemID];

            }
            else
            {
                return null;
            }
        }


        //IBuff
        public static void RegisterBuffObject(string buffOBJID, IBuffObject buffOBJ)
        {
            
            // This prefix includes a colon, so ID "7" becomes "BuffObject: 7"; lookups must
            // include it.
            string buffObjectKey = "BuffObject: " + buffOBJID;
            buffObjects.Add(buffObjectKey, buffOBJ);
            buffOBJ.Tr.name = buffObjectKey;

        }

        public static void UnregisterBuffObject(string itemID)
        {
            buffObjects.Remove(itemID);
        }

        public static IBuffObject GetBuffObject(string itemID)
        {
            if (itemID == "Null")
                return null;

            if (string.IsNullOrEmpty(itemID))
                return null;

            if (buffObjects.ContainsKey(itemID))
            {
                return buffObjects[itemID];

            }
            else
            {
                return null;
            }
        }

        //Windows

        public static void RegisterBreakableEnvironment(string windowID, BreakableEnvironment w)
        {
            // Stored under "Breakable Environment " plus the ID, in the same breakableEnvi
            // dictionary that UnregisterWindow and GetWindow use.
            string breakableKey = "Breakable Environment " + windowID;
            breakableEnvi.Add(breakableKey, w);
            w.transform.name = breakableKey;

        }

        public static void UnregisterWindow(string windowID)
        {
            // Expects the full prefixed key, like the other Unregister methods.
            breakableEnvi.Remove(windowID);
        }

        public static BreakableEnvironment GetWindow(string windowID)
        {
            if (windowID == "Null")
                return null;

            if (string.IsNullOrEmpty(windowID))
                return null;

            // Returns null for "Null", empty or unknown keys, so callers must check the result.
            if (breakableEnvi.ContainsKey(windowID))
            {
                return breakableEnvi[windowID];
            }
            else
            {
                return null;
            }
        }

    #endregion
}
