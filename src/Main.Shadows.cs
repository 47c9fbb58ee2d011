using UnityEngine;

/// <summary>
/// All the logic here in the partial classes of Main can be called both runtime and before coding in editor.
/// To do that in "Before coding" case you need to check "All editor scripts active" flag of
/// ProceduralGrass_Editor.
/// </summary>
public partial class Main : MonoBehaviour
{
    /// <summary>
    /// Creates object's shadow and integrates its texture with the shadow map
    /// </summary>
    public static void InstantiateObjectShadow(BatchElementClass b, int ShadowVerticesRowCount, Material shadowMaterial, Color32[] ObjectShadowTextureColors, int ShadowTextureWidth)
    {
        //Base bounds (object renderers bounds) on which the shadow shape and size will be based
        Bounds BaseBounds = Helpers.GetSummaryBoundsOfAllObjectRenderers(b.tTransform, true);
        //Multiply base bounds size to incease shadow's size
        BaseBounds.size *= BaseShadowK;
        //Calculate base mesh size (it will be adjusted based on terrain form later on)
        Vector3 BaseMeshSize = new Vector3(BaseBounds.size.x, BaseBounds.size.y * BaseShadowK, BaseBounds.size.z);
        //Create shadow game objects
        b.shadow = new GameObject("Shadow").transform;
        //Calculate base mesh center on X-Z plane
        Vector3 BaseMeshCenter = BaseBounds.center +
            new Vector3(0, 0, BaseMeshSize.y * 0.5f) +
            new Vector3(0, 0, BaseBounds.size.z * 0.5f) +
            new Vector3(0, 0, b.shadowOffset);
        //Calculate shadow Y position as terrain height based on shadow's X-Z plane center point 
        Vector3 ShadowPos = GetVector3WithTerrainHeight(BaseMeshCenter, 0);
        //Apply shadow position
        b.shadow.transform.position = ShadowPos;
        //Create shadow mesh components
        MeshFilter mf = b.shadow.gameObject.AddComponent<MeshFilter>();
        b.shadow.gameObject.AddComponent<MeshRenderer>();
        //Instantiate and apply shadow mesh with base bounds size
        b.shadowMesh = Helpers.InstantiatePlaneMesh(BaseMeshSize.x, BaseMeshSize.y, ShadowVerticesRowCount);
        b.shadowMeshVertices = b.shadowMesh.vertices;
        mf.sharedMesh = b.shadowMesh;
        //Apply shadow shader material
        b.shadow.renderer.sharedMaterial = shadowMaterial;
        //Update shadow vertices positions based on terrain bumps
        UpdateObjectShadow(b);
        //Add this object to the shadow map
        AddObjectOnShadowMap(BaseMeshCenter, 
                             BaseBounds.size, 
                             ObjectShadowTextureColors, 
                             (int) (ShadowTextureWidth * BaseShadowK));
    }
}
