using UnityEngine;

/// <summary>
/// The car's engine and skid sounds, updated by Main each race frame.
/// </summary>
public class CarSound : MonoBehaviour
{
    public int CarNumber;
    public AudioSource EngineAudio;
    public AudioSource SkidAudio;

    const float IdlePitch = 0.5f;
    const float SkidSlip = 3f;
    const float SkidBrakeSpeed = 10f;

    /// <summary>
    /// Keeps the engine playing with its pitch rising with speed; plays the skid while sliding or braking hard.
    /// </summary>
    public void UpdateCarSound()
    {
        Main.CarClass car = Main.Car[CarNumber];
        Vector3 v = transform.InverseTransformDirection(car.cRigidbody.velocity);
        float speed = Mathf.Abs(v.z);

        if (!EngineAudio.isPlaying)
        {
            EngineAudio.Play();
        }
        EngineAudio.pitch = IdlePitch + speed / (car.cControl.baseSpeed * car.cControl.motorForceFactor);

        bool skid = Mathf.Abs(v.x) > SkidSlip || (car.cControl.brakeInput > 0.5f && speed > SkidBrakeSpeed);
        if (skid && !SkidAudio.isPlaying)
        {
            SkidAudio.Play();
        }
        else if (!skid && SkidAudio.isPlaying)
        {
            SkidAudio.Stop();
        }
    }
}
