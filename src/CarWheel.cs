using UnityEngine;

/// <summary>
/// Wheel grip: each fixed step takes away part of the car's sideways slip at this wheel.
/// </summary>
public class CarWheel : MonoBehaviour
{
    public float sidewaysForceFactor = 1f;

    const float SideGrip = 2.5f;
    Rigidbody body;

    void Start()
    {
        body = transform.parent.GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        if (body.isKinematic)
        {
            return;
        }
        Transform car = transform.parent;
        //Sideways along the ground: the grip leaves the vertical velocity to the body
        Vector3 side = Vector3.Cross(Vector3.up, car.forward).normalized;
        Vector3 v = body.velocity + Vector3.Cross(body.angularVelocity, transform.position - car.position);
        float slip = Vector3.Dot(v, side);
        body.velocity -= side * (slip * Mathf.Clamp(sidewaysForceFactor * SideGrip * Time.fixedDeltaTime, 0f, 1f));
    }
}
