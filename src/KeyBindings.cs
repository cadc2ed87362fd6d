/*
 * Gives static read access to every rebindable control as a KeyCode. Each binding is stored in
 * PlayerPrefs as the KeyCode's name under a fixed key, such as ForwardKey. Each property reads and
 * parses that string on every access, so a change saved by KeyboardEventSystem takes effect on the
 * next read. When a key has never been saved, the property returns a built-in default, and these
 * defaults match the ones KeyboardEventSystem writes on reset.
 */
using System;
using UnityEngine;

public class KeyBindings : MonoBehaviour
{
    /// <summary>
    /// The PlayerPrefs key name must match the binding row's GameObject name in the settings UI,
    /// because that is the key KeyboardEventSystem saves under.
    /// </summary>
    public static KeyCode InteractKey
    {
        get
        {
            if (PlayerPrefs.HasKey("InteractKey"))
            {
                // Enum.Parse throws if the stored string is not a KeyCode name, so only
                // KeyCode.ToString() values should be saved under these keys.
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("InteractKey"));
            }

            else
            {
                // Used only when the key has never been saved, for example before any rebinding or
                // reset.
                return KeyCode.E;
            }
        }
    }
    
    public static KeyCode ThrowKey
    {
        get
        {
            if (PlayerPrefs.HasKey("ThrowKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ThrowKey"));
            }

            else
            {
                return KeyCode.Mouse0;
            }
        }
    }

    public static KeyCode ReloadKey
    {
        get
        {
            if (PlayerPrefs.HasKey("ReloadKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ReloadKey"));
            }

            else
            {
                return KeyCode.R;
            }
        }
    }

    public static KeyCode CancelThrowKey
    {
        get
        {
            if (PlayerPrefs.HasKey("CancelThrowKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CancelThrowKey"));
            }

            else
            {
                // Same default as AimWeaponKey, so both actions read right mouse button unless one
                // is rebound.
                return KeyCode.Mouse1;
            }
        }
    }

    public static KeyCode AimWeaponKey
    {
        get
        {
            if (PlayerPrefs.HasKey("AimWeaponKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("AimWeaponKey"));
            }

            else
            {
                return KeyCode.Mouse1;
            }
        }
    }

    public static KeyCode KickGrandsonKey
    {
        get
        {
            if (PlayerPrefs.HasKey("KickGrandsonKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("KickGrandsonKey"));
            }

            else
            {
                // Same default as InteractKey, so both actions start on E.
                return KeyCode.E;
            }
        }
    }

    //Movement
    public static KeyCode ForwardKey
    {
        get
        {
            if (PlayerPrefs.HasKey("ForwardKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ForwardKey"));
            }

            else
            {
                // Movement defaults follow the usual W, A, S and D layout across this and the next
                // three properties.
                return KeyCode.W;
            }
        }
    }

    public static KeyCode BackwardsKey
    {
        get
        {
            if (PlayerPrefs.HasKey("BackwardsKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("BackwardsKey"));
            }

            else
            {
                return KeyCode.S;
            }
        }
    }

    public static KeyCode RightKey
    {
        get
        {
            if (PlayerPrefs.HasKey("RightKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("RightKey"));
            }

            else
            {
                return KeyCode.D;
            }
        }
    }

    public static KeyCode LeftKey
    {
        get
        {
            if (PlayerPrefs.HasKey("LeftKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("LeftKey"));
            }

            else
            {
                return KeyCode.A;
            }
        }
    }

    public static KeyCode CrouchKey
    {
        get
        {
            if (PlayerPrefs.HasKey("CrouchKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CrouchKey"));
            }

            else
            {
                return KeyCode.C;
            }
        }
    }
    
    public static KeyCode JumpKey
    {
        get
        {
            if (PlayerPrefs.HasKey("JumpKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("JumpKey"));
            }

            else
            {
                return KeyCode.Space;
            }
        }
    }

    public static KeyCode SprintKey
    {
        get
        {
            if (PlayerPrefs.HasKey("SprintKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("SprintKey"));
            }

            else
            {
                // Last of the parse-or-default properties; a new binding follows the same pattern
                // with its own PlayerPrefs key and default.
                return KeyCode.LeftShift;
            }
        }
    }
}
