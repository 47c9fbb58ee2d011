using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// All the logic here in the partial classes of Main can be called both runtime and before coding in editor.
/// To do that in "Before coding" case you need to check "All editor scripts active" flag of
/// ProceduralGrass_Editor.
/// </summary>
public partial class Main : MonoBehaviour
{
    /// <summary>
    /// Gets car data and instantiates car object
    /// </summary>
    void InstantiateCar(string name, 
                        Material carMaterial, 
                        Material Lod1Material, 
                        bool userInput, 
                        float TheSpeed)
    {
        CarClass NewCar = new CarClass();
        //Instantiate car object
        NewCar.cTransform = new GameObject(name).transform;
        //Set if simple car or controlled/one with input
        NewCar.cExternalInput =   !userInput;
        carMaterial.color = new Color(1, 1, 1, 1);
        //Instantiate main car elements only if car is controlled or of high LOD
        if (!NewCar.cExternalInput)
        {
            //---------------------------------------------------------------------------------------
            //Instantiate car's body object
            NewCar.CarBody = new GameObject("Body").transform;
            NewCar.CarBody.parent = NewCar.cTransform;
            NewCar.CarBody.gameObject.AddComponent<MeshRenderer>();
            NewCar.CarBody.localPosition = new Vector3(0f, 0.95f, 0f);
            MeshFilter mf = NewCar.CarBody.gameObject.AddComponent<MeshFilter>();
            mf.sharedMesh = BaseCarBodyMesh;
            NewCar.CarBody.renderer.sharedMaterial = carMaterial;
            Vector3 CarBodySize = Helpers.GetSummaryBoundsOfAllObjectRenderers(NewCar.cTransform, true).size;

            //Add the rigidbody to transform with physics
            GameObject ParentObj = NewCar.cTransform.gameObject;
            NewCar.cRigidbody = ParentObj.AddComponent<Rigidbody>();
            //Set vehcile mass
            NewCar.cRigidbody.mass = 1380;
            //Set car drag
            NewCar.cRigidbody.drag = 0;
            //Set car body angular drag
            NewCar.cRigidbody.angularDrag = 0.05f;
            //Ccar uses gravity
            NewCar.cRigidbody.useGravity = true;
            //Ccar uses physics
            NewCar.cRigidbody.isKinematic = false;
            //Set rigidbody interpolation
            NewCar.cRigidbody.interpolation = RigidbodyInterpolation.Interpolate;

            //Add collider
            MeshCollider c = NewCar.CarBody.gameObject.AddComponent<MeshCollider>();
            c.sharedMesh = BaseCarBodyColliderMesh;
            c.convex = true;
            //---------------------------------------------------------------------------------------
            //Add car control script
            NewCar.cControl = ParentObj.AddComponent<CarControl>();
            NewCar.cControl.readUserInput = userInput;
            NewCar.cControl.CarNumber = Car.Count;
            //Add car visuals script
            NewCar.cVisuals = ParentObj.AddComponent<CarVisuals>();
            NewCar.cVisuals.CarNumber = Car.Count;
            //Add car sound script
            NewCar.cSound = ParentObj.AddComponent<CarSound>();
            NewCar.cSound.CarNumber = Car.Count;
            //Create audio object
            Transform AudioObject = new GameObject("CarAudio").transform;
            AudioObject.parent = NewCar.cTransform;
            //Create object for engine audio source
            Transform Engine = new GameObject("Engine").transform;
            Engine.parent = AudioObject;
            //Create new audio source for car engine
            NewCar.cSound.EngineAudio = Engine.gameObject.AddComponent<AudioSource>();
            NewCar.cSound.EngineAudio.clip = CarEngineSound;
            NewCar.cSound.EngineAudio.rolloffMode = AudioRolloffMode.Logarithmic;
            NewCar.cSound.EngineAudio.minDistance = CarBodySize.z * 0.25f;
            NewCar.cSound.EngineAudio.maxDistance = 100;
            NewCar.cSound.EngineAudio.playOnAwake = false;
            NewCar.cSound.EngineAudio.loop = true;
            NewCar.cSound.EngineAudio.dopplerLevel = 0;
            //Create object for skid audio source
            Transform Skid = new GameObject("Skid").transform;
            Skid.parent = AudioObject;
            //Create new audio source for car skid
            NewCar.cSound.SkidAudio = Skid.gameObject.AddComponent<AudioSource>();
            NewCar.cSound.SkidAudio.clip = CarSkidSound;
            NewCar.cSound.SkidAudio.rolloffMode = AudioRolloffMode.Logarithmic;
            NewCar.cSound.SkidAudio.minDistance = CarBodySize.z * 0.125f;
            NewCar.cSound.SkidAudio.maxDistance = 100;
            NewCar.cSound.SkidAudio.playOnAwake = false;
            NewCar.cSound.SkidAudio.loop = false;
            NewCar.cSound.SkidAudio.dopplerLevel = 0;

            //---------------------------------------------------------------------------------------
            //Instantiate car checkpoint - the point towards which the car drives along the race spline
            NewCar.CarNextCheckPointTransform = InstantiateCheckPoint();
        }

        //---------------------------------------------------------------------------------------
        //Instantiate colliders for each wheels, load data from base wheel
        bool CombineMeshesToDecreaseVertices = false;

        if (!NewCar.cExternalInput)
        {
            NewCar.cCarWheel = new List<CarWheel>();

            //Set default wheels position
            float WheelForwardOffset = -0.9309998f;
            float WheelPosY = 0.3299999f;
            float WheelRightOffset = 1.241936f;
            float WheelLeftOffset = -1.380226f;

            float WheelInnerOffset = 0.2480011f;

            for (int w = 0; w < 4; w++)
            {
                NewCar.Wheel[w] = (Object.Instantiate(CarWheelPrefab) as GameObject).transform;
                NewCar.Wheel[w].parent = NewCar.cTransform;
                NewCar.Brake[w] = NewCar.Wheel[w].FindChild("Brake");
                NewCar.Tire[w] = NewCar.Brake[w].FindChild("Tire");
                //Add wheel collider

                WheelCollider Wc = null;
                JointSpring js = new JointSpring();
                CarWheel cW = null;

                if (!NewCar.cExternalInput)
                {
                    Wc = NewCar.Wheel[w].GetComponent<WheelCollider>();
                    js = Wc.suspensionSpring;
                    cW = NewCar.Wheel[w].GetComponent<CarWheel>();
                    Wc.enabled = true;
                    cW.enabled = true;
                }

                float CarJointSpringSpring = 10000;
                float CarJointSpringDamper = 600;
                float CarJointSpringSpringRear = 8300;
                float CarJointSpringDamperRear = 492;
                float CarJointSpringSidewaysForceFactor = 1.05f;
                float CarJointSpringSidewaysForceFactorRear = 0.95f;
                float WheelSideOffset = 0;
                float BrakeAngleY = 0;
                Vector3 Position = default(Vector3);
                string PostFix = string.Empty;

                if (w == 0)
                {
                    PostFix = "FL";
                    Position = new Vector3(WheelForwardOffset, WheelPosY, WheelRightOffset);
                    BrakeAngleY = 180;

                    if (!NewCar.cExternalInput)
                    {
                        js.spring = CarJointSpringSpring;
                        js.damper = CarJointSpringDamper;
                        cW.sidewaysForceFactor = CarJointSpringSidewaysForceFactor;
                    }

                    WheelSideOffset = WheelInnerOffset;
                }
                else if (w == 1)
                {
                    PostFix = "FR";
                    Position = new Vector3(-WheelForwardOffset, WheelPosY, WheelRightOffset);
                    BrakeAngleY = 0;

                    if (!NewCar.cExternalInput)
                    {
                        js.spring = CarJointSpringSpring;
                        js.damper = CarJointSpringDamper;
                        cW.sidewaysForceFactor = CarJointSpringSidewaysForceFactor;
                    }

                    WheelSideOffset = -WheelInnerOffset;
                }
                else if (w == 2)
                {
                    PostFix = "RL";
                    Position = new Vector3(WheelForwardOffset, WheelPosY, WheelLeftOffset);
                    BrakeAngleY = 180;

                    if (!NewCar.cExternalInput)
                    {
                        js.spring = CarJointSpringSpringRear;
                        js.damper = CarJointSpringDamperRear;
                        cW.sidewaysForceFactor = CarJointSpringSidewaysForceFactorRear;
                    }

                    WheelSideOffset = WheelInnerOffset;
                }
                else if (w == 3)
                {
                    PostFix = "RR";
                    Position = new Vector3(-WheelForwardOffset, WheelPosY, WheelLeftOffset);
                    BrakeAngleY = 0;

                    if (!NewCar.cExternalInput)
                    {
                        js.spring = CarJointSpringSpringRear;
                        js.damper = CarJointSpringDamperRear;
                        cW.sidewaysForceFactor = CarJointSpringSidewaysForceFactorRear;
                    }

                    WheelSideOffset = -WheelInnerOffset;
                }

                NewCar.Wheel[w].name = "Wheel" + PostFix;
                NewCar.Wheel[w].position = Position;
                NewCar.Brake[w].localEulerAngles = new Vector3(0, BrakeAngleY, 0);
                NewCar.Brake[w].localPosition = new Vector3(
                    WheelSideOffset,
                    NewCar.Brake[w].localPosition.y,
                    NewCar.Brake[w].localPosition.z);
                NewCar.Brake[w].name = "Brake";
                NewCar.Tire[w].name = "Tire";
                NewCar.Tire[w].renderer.sharedMaterial = carMaterial;

                if (!NewCar.cExternalInput)
                {
                    Wc.suspensionSpring = js;
                    NewCar.cCarWheel.Add(NewCar.Wheel[w].GetComponent<CarWheel>());
                }
            }

            if (CombineMeshesToDecreaseVertices)
            {
                //Combine all car meshes into a single one to decrease vertices
                List<Transform> ts = new List<Transform>();
                ts.Add(NewCar.CarBody);

                for (int w = 0; w < NewCar.Tire.Length; w++)
                {
                    ts.Add(NewCar.Tire[w]);
                }

                Helpers.CombineChildren(ts, NewCar.CarBody.renderer.material);
                MeshFilter mf = NewCar.CarBody.GetComponentInChildren<MeshFilter>();
                //Move car's local position to compensate the combinations/rotations
                Vector3[] vs = mf.mesh.vertices;
                Vector3 move = new Vector3(0, 0.95f, 0);

                for (int v = 0; v < vs.Length; v++)
                {
                    vs[v] -= move;
                }

                mf.mesh.vertices = vs;

                //Save mesh to file
                Helpers.MeshToFile(mf, "Assets/Resources/Meshes/Cars/Car.obj", "Car");
            }
        }
        else
        {
            string BaseName = NewCar.cTransform.name;
            DestroyImmediate(NewCar.cTransform.gameObject);

            NewCar.cTransform = (Object.Instantiate(CarImposter) as GameObject).transform;
            //Rename corrupted by clone name
            NewCar.cTransform.name = BaseName;
            //Store original imposter colliders
            Transform Child0 = NewCar.cTransform.FindChild("Lod_0");
            Transform Child1 = NewCar.cTransform.FindChild("Lod_1");
            NewCar.CarBody = Child0;
            Child1.renderer.sharedMaterial = Lod1Material;
            //Add rigidbody
            Rigidbody r = Child0.gameObject.AddComponent<Rigidbody>();
            //Make it only collide but don't move
            r.isKinematic = true;
            r.useGravity = false;
            r.useConeFriction = false;
            //Add collider
            MeshCollider c = Child0.gameObject.AddComponent<MeshCollider>();
            c.sharedMesh = BaseCarBodyColliderMesh;
            c.convex = true;

            Child0.renderer.sharedMaterial = carMaterial;

            //Add imposter
            AddImposter(NewCar.cTransform, CarLodDistance, ImpostersClasses.Car, false);

            NewCar.TheSpeed = TheSpeed;
        }

        //---------------------------------------------------------------------------------------
        Car.Add(NewCar);

        if (Car0OriginalBounds == default(Bounds))
        {
            Car0OriginalBounds = Helpers.GetSummaryBoundsOfAllObjectRenderers(Car[0].cTransform, true);
        }

        //By the way set car interaction distance as minimal car base max bounds length (X or Y)
        if (CarInteractionDistance == 0)
        {
            CarInteractionDistance = Car0OriginalBounds.size.x * 1.25f;
            ShadowOffsetXZ = CarInteractionDistance * 0.1f;
        }
        //---------------------------------------------------------------------------------------

        //Instantiate car shadow
        InstantiateCarShadow(Car.Count-1);

        if (!NewCar.cExternalInput)
        {
            //Instantiate car damage splines
            InitCarDamage(Car.Count-1);
            //Create empty list
            CarSquareNumber.Add(-1);
            LastCarSquareNumber.Add(-1);
            TreesNumbersInCarSquares.Add(new List<int>());
            //Instantiate car trees colliders
            InstantiateTreeCollider(Car.Count-1);
            //Create empty list
            AnimalsNumbersInCarSquares.Add(new List<int>());
            //Instantiate car animals colliders
            InstantiateAnimalCollider(Car.Count-1);
            //Create empty list
            BushesNumbersInCarSquares.Add(new List<int>());
        }
    }
}
