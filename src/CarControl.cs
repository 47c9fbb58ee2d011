using UnityEngine;

/// <summary>
/// Drives the player's car through its Rigidbody from the inputs that Main sets each frame.
/// Top speed is baseSpeed * motorForceFactor * TurboBoost; the opponents run at 0.32..0.42 of it.
/// </summary>
public class CarControl : MonoBehaviour
{
    public bool readUserInput;
    public int CarNumber;
    public float steerInput;
    public float motorInput;
    public float brakeInput;
    public int gearInput = 1;
    public float baseSpeed = 50f;
    public float motorForceFactor = 1f;

    const float Acceleration = 10f;
    const float BrakeDeceleration = 20f;
    const float RollingDeceleration = 1f;
    const float TurnRate = 1.5f;
    const float FullTurnSpeed = 10f;

    void FixedUpdate()
    {
        Main.CarClass car = Main.Car[CarNumber];
        Rigidbody body = car.cRigidbody;
        if (body.isKinematic)
        {
            return;
        }

        float steer = 0f, motor = 0f, brake = 0f;
        if (readUserInput)
        {
            steer = steerInput;
            motor = motorInput;
            brake = brakeInput;
        }

        float dt = Time.fixedDeltaTime;
        float y = body.velocity.y;
        Vector3 v = transform.InverseTransformDirection(body.velocity);
        float d = brake * BrakeDeceleration * dt;
        if (motor > 0f && gearInput != 0)
        {
            float target = baseSpeed * motorForceFactor * car.TurboBoost * motor * gearInput;
            float a = Acceleration * dt;
            v.z += Mathf.Clamp(target - v.z, -a, a);
        }
        else
        {
            d += RollingDeceleration * dt;
        }
        v.z -= Mathf.Clamp(v.z, -d, d);

        Vector3 w = transform.TransformDirection(v);
        body.velocity = new Vector3(w.x, y, w.z);
        //Turn faster with speed up to FullTurnSpeed, the other way round when reversing
        Vector3 av = body.angularVelocity;
        body.angularVelocity = new Vector3(av.x, steer * TurnRate * Mathf.Clamp(v.z / FullTurnSpeed, -1f, 1f), av.z);
    }
}
