using UnityEngine;

/// <summary>
/// Turns and spins the car's wheels and keeps the collisions in the car's local space for UpdateCarDamage.
/// </summary>
public class CarVisuals : MonoBehaviour
{
    public int CarNumber;
    public Vector3 localImpactVelocity;
    public Vector3 localDragVelocityDiscrete;
    public Vector3 localImpactPosition;

    const float MaxSteerAngle = 30f;
    const float WheelRadius = 0.33f;
    //The kept collision has been seen by one UpdateCarDamage already
    bool reported;

    /// <summary>
    /// Clears the collision reported last frame, steers the front wheels and spins every tire.
    /// </summary>
    public void UpdateCarVisuals()
    {
        if (reported)
        {
            localImpactVelocity = Vector3.zero;
            localDragVelocityDiscrete = Vector3.zero;
            Main.CarImpacted = false;
        }
        reported = true;

        Main.CarClass car = Main.Car[CarNumber];
        float steer = car.cControl.steerInput * MaxSteerAngle;
        float speed = transform.InverseTransformDirection(car.cRigidbody.velocity).z;
        float spin = speed * Time.deltaTime / WheelRadius * 180f / Mathf.PI;
        for (int i = 0; i < 4; i++)
        {
            //Left wheels (0, 2) are turned round by InstantiateCar
            bool left = i % 2 == 0;
            if (i < 2)
            {
                car.Brake[i].localEulerAngles = new Vector3(0f, (left ? 180f : 0f) + steer, 0f);
            }
            car.Tire[i].Rotate(Vector3.right, left ? -spin : spin, Space.Self);
        }
    }

    void OnCollisionEnter(Collision c)
    {
        localImpactVelocity = transform.InverseTransformDirection(c.relativeVelocity);
        localImpactPosition = transform.InverseTransformPoint(c.contacts[0].point);
        reported = false;
        Main.CarImpacted = true;
        Main.CarImpactSoundSource.Play();
    }

    void OnCollisionStay(Collision c)
    {
        localDragVelocityDiscrete = transform.InverseTransformDirection(c.relativeVelocity);
        if (localImpactVelocity.sqrMagnitude == 0f)
        {
            localImpactPosition = transform.InverseTransformPoint(c.contacts[0].point);
        }
        reported = false;
    }
}
