/*
 * Moves the object steadily to the right, either through its Rigidbody in physics steps or by
 * shifting its transform each frame, as chosen by moveType.
 */
using UnityEngine;

public class TranslateScript : MonoBehaviour
{
    public enum MoveType { MovePosition, Translate }; 
    public float speed = 5f;
    public MoveType moveType;
    private Rigidbody rbody;

    void Start()
    {
        rbody = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        if (moveType == MoveType.MovePosition) {
            // Moves along world right at speed units per second. Inside FixedUpdate, deltaTime
            // equals the fixed step.
            rbody.MovePosition(transform.position + Vector3.right * Time.deltaTime * speed);
        }
    }

    void Update()
    {
        if (moveType == MoveType.Translate)
        {
            // Moves along the object's local right by speed times 0.01 per frame, for example 0.05
            // at speed 5, so the rate depends on frame rate.
            transform.Translate(Vector3.right * speed * 0.01f);
        }
    }
}
