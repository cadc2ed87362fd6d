// Plain stand-in for RayFire (namespace RayFire), written for this project so that the game's scripts
// build and run outside Unity. It is not RayFire: nothing is cut into fragments. Demolishing an
// object takes it out of the scene (it is deactivated, so what it scheduled still runs), and damage
// demolishes an object once it reaches the object's strength.
using System;
using UnityEngine;

namespace RayFire
{
    public enum DemolitionType
    {
        Runtime
    }

    public enum ObjectType
    {
        Mesh
    }

    public enum SimType
    {
        Dynamic
    }

    [Serializable]
    public class RFLimitations
    {
        /// <summary>Stored only: this stand-in never demolishes on collisions by itself.</summary>
        public bool byCollision = true;
    }

    /// <summary>A demolishable object. Demolish deactivates its GameObject; ApplyDamage adds up damage
    /// and demolishes once the total reaches strength.</summary>
    public class RayfireRigid : MonoBehaviour
    {
        public DemolitionType demolitionType;
        public ObjectType objectType;
        public SimType simulationType;
        public RFLimitations limitations = new RFLimitations();

        /// <summary>Not a library member: the total damage that demolishes the object (host setting).</summary>
        const float Strength = 100f;

        float m_Damage;
        bool m_Demolished;
        bool m_Initialized;

        /// <summary>Not a library member: the damage taken so far.</summary>
        public float damage => m_Damage;

        /// <summary>Not a library member: whether Demolish has run.</summary>
        public bool demolished => m_Demolished;

        /// <summary>Not a library member: whether Initialize has run.</summary>
        public bool initialized => m_Initialized;

        public void Initialize() => m_Initialized = true;

        public void Demolish()
        {
            if (m_Demolished || this == null)
            {
                return;
            }
            m_Demolished = true;
            gameObject.SetActive(false);
        }

        /// <summary>Adds damageValue (point, radius and collider are not used) and demolishes the object
        /// when the total reaches strength; returns whether this call demolished it.</summary>
        public bool ApplyDamage(float damageValue, Vector3 damagePoint, float damageRadius = 0, Collider coll = null)
        {
            if (m_Demolished || this == null)
            {
                return false;
            }
            m_Damage += damageValue;
            if (m_Damage < Strength)
            {
                return false;
            }
            Demolish();
            return true;
        }
    }

    /// <summary>A dust effect: Emit counts the bursts.</summary>
    public class RayfireDust : MonoBehaviour
    {
        /// <summary>Not a library member: how many times Emit ran.</summary>
        public int emitCount { get; private set; }

        public void Emit() => emitCount++;
    }
}
