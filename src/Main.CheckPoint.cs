using UnityEngine;

/// <summary>
/// All the logic here in the partial classes of Main can be called both runtime and before coding in editor.
/// To do that in "Before coding" case you need to check "All editor scripts active" flag of
/// ProceduralGrass_Editor.
/// </summary>
public partial class Main : MonoBehaviour
{
    /// <summary>
    /// Instantiates vehicle checkpoint.
    /// </summary>
    Transform InstantiateCheckPoint()
    {
        Transform t = new GameObject("CheckPoint").transform;
        //Create checkpoint mesh components
        MeshFilter mf = t.gameObject.AddComponent<MeshFilter>();
        t.gameObject.AddComponent<MeshRenderer>();
        //Create checkpoint mesh
        mf.sharedMesh = Helpers.InstantiatePlaneMesh(5f, 5f, 2);
        //Rotate mesh
        Helpers.RotateMesh(mf.sharedMesh, Quaternion.Euler(new Vector3(-90, 0, 180)));
        t.renderer.material = CheckPointMaterial;
        //Hide checkpoint below terrain
        t.transform.position = new Vector3(0, -TerrainSize, 0);

        return t;
    }
}
