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
    /// Returns whole grass mesh.
    /// </summary>
    public static GameObject GetBaseGrassBatch(int GrassRowCount, float BaseWidth, float offsetMultiplier)
    {
        Transform GrassTransform = new GameObject("BaseGrassBatch").transform;
        List<Transform> GrassTransforms = new List<Transform>();
        float fiOffset = offsetMultiplier * (GrassRowCount * 0.5f);
        Vector3 HalfFieldSize = new Vector3(fiOffset, 0, fiOffset);

        float fGrassOffsetXZ;

        fGrassOffsetXZ = offsetMultiplier * 0.5f;

        for (int Row = 0; Row < GrassRowCount; Row++)
        {
            for (int Column = 0; Column < GrassRowCount; Column++)
            {
                int fiGrassNumber = Row * GrassRowCount + Column;

                float x = Column * offsetMultiplier;
                float z = Row * offsetMultiplier;

                float Rand = Helpers.RandomFloat(fiGrassNumber, Seed);

                float r1;
                float r2;

                r1 = Random.Range(-fGrassOffsetXZ, fGrassOffsetXZ);
                r2 = Random.Range(-fGrassOffsetXZ, fGrassOffsetXZ);

                Vector3 GrassPos = new Vector3(x + r1, 0, z + r2);
                Vector3 GrassPos2 = GrassPos - HalfFieldSize;

                Transform t = (Object.Instantiate(BaseGrass) as GameObject).transform;
                t.parent = GrassTransform;
                t.transform.position = GrassPos2;
                float ry = Rand * 360;
                t.eulerAngles = new Vector3(0, ry, 0);

                GrassTransforms.Add(t.transform);
            }
        }

        Helpers.CombineChildren(GrassTransforms, GrassMaterial);

        return GrassTransform.gameObject;
    }

    /// <summary>
    /// Builds and instantiates grass
    /// </summary>
    void InstantiateGrass()
    {
        //Initialize grass object so all the instantiated grass will go into this object hierarchy
        Transform GrassT = new GameObject("Grass").transform;
        Transform Grass1T = new GameObject("Grass1").transform;
        Transform Grass2T = new GameObject("Grass2").transform;
        //Clone source material into color-specific material
        GrassColor1Material = Object.Instantiate(GrassMaterial) as Material;
        GrassColor1Material.SetFloat("_TerrainSize", TerrainSize);
        GrassColor1Material.color = GrassColor1;
        //Ditto
        GrassColor2Material = Object.Instantiate(GrassMaterial) as Material;
        GrassColor2Material.SetFloat("_TerrainSize", TerrainSize);
        GrassColor2Material.color = GrassColor2;
        //Apply wind force within materials
        GrassColor1Material.SetFloat("WindForce", GrassWindForce);
        GrassColor2Material.SetFloat("WindForce", GrassWindForce);
        //Apply flatten multiplier within materials
        GrassColor1Material.SetFloat("FlatteningMultiplier", GrassFlatteningMultiplier);
        GrassColor2Material.SetFloat("FlatteningMultiplier", GrassFlatteningMultiplier);

        float WindDistance = GrassLodDistance * 0.75f;
        GrassColor1Material.SetFloat("WindDistance", WindDistance);
        GrassColor2Material.SetFloat("WindDistance", WindDistance);

        //If base grass batch mesh should be generated (for example if grass width changed)
        if (GenerateBaseGrassBatchMesh)
        {
            //Load grass mesh
            BaseGrass = Resources.Load("Meshes/Grass") as GameObject;
            //Scale mesh to desirable 'real life' IRL size
            Helpers.ScaleObjectMesh(BaseGrass, new Vector3(1.65f, 1.1f, 1.65f));
            //Calculate base grass bounds
            Vector3 BaseGrassSize = BaseGrass.GetComponent<MeshFilter>().sharedMesh.bounds.size;
            //Apply base grass width
            BaseGrassWidth = BaseGrassSize.x;
            BaseGrassHeight = BaseGrassSize.y;
            //Calculate base grass offset multiplier for base grass batch
            float BaseGrassBatchOffsetMultiplier = BaseGrassBatchSetWidth / BaseGrassBatchRowCount;
            //Create grass mesh that would serve as a barch holding multiple grasses instances
            GameObject OneGrass = GetBaseGrassBatch(BaseGrassBatchRowCount, 
                                                    BaseGrassWidth,
                                                    BaseGrassBatchOffsetMultiplier);
            //Save this batch mesh to file
            Helpers.MeshToFile(OneGrass.GetComponentInChildren<MeshFilter>(), 
                "Assets/Resources/Meshes/GrassBatch.obj", 
                "GrassBatch");
            //Destroy this batch
            Object.DestroyImmediate(OneGrass);
        }

        //---------------------------------------------------------------------------------------------------

        //Instantiate grass batch imposter
        GameObject OneGrassBatch = Object.Instantiate(Resources.Load(
            "Prefabs/Imposters/GrassBatch_Imposter") as GameObject) as GameObject;
        //Instantiate 2 base grass colors for imposter
        Material OneGrassColor1Material = Object.Instantiate(
            OneGrassBatch.transform.GetChild(1).renderer.material) as Material;
        OneGrassColor1Material.color = GrassColor1 * 0.5f;
        Material OneGrassColor2Material = Object.Instantiate(
            OneGrassBatch.transform.GetChild(1).renderer.material) as Material;
        OneGrassColor2Material.color = GrassColor2 * 0.5f;

        //Calculate grass batch size
        Bounds OneGrassBatchBounds = Helpers.GetSummaryBoundsOfAllObjectRenderers(OneGrassBatch.transform, 
            true);

        //Save grass batch mesh
        BaseGrassBatchMesh = OneGrassBatch.GetComponentInChildren<MeshFilter>().sharedMesh;
        BaseGrassHeight = OneGrassBatchBounds.size.y;

        //---------------------------------------------------------------------------------------------------
        //Calculate half terrain size as Vector3 object
        Vector3 HalfFieldSize = new Vector3(TerrainSizeHalf, 0, TerrainSizeHalf);
        //Calculate grass batch mesh height divided by 2
        BaseGrassHeightHalf = BaseGrassHeight * 0.5f;
        //Make storage for grass transforms
        List<Transform> GrassTransforms = new List<Transform>();

        //Instantiate grass objects
        float BaseGrassBatchObjectSetRowOffset = BaseGrassBatchSetWidth * 1.0f;
        int GrassBatchSetRowCount = Mathf.CeilToInt(TerrainSize / BaseGrassBatchObjectSetRowOffset);
        int MaxShadowsBatchVertsCount =  65535;

        for (int Row = 0; Row < GrassBatchSetRowCount; Row++)
        {
            for (int Column = 0; Column < GrassBatchSetRowCount; Column++)
            {
                //Calculate barch mesh position
                Vector3 BatchPos = new Vector3((Column + 0.5f) * BaseGrassBatchObjectSetRowOffset,
                                             0,
                                             (Row + 0.5f) * BaseGrassBatchObjectSetRowOffset) 
                                             - HalfFieldSize;
                //Calculate grass number
                int GrassNumber = (Column * GrassBatchSetRowCount + Row) * (Column - Row);
                //Calculate barch mesh rotation
                float RotateAngleY =  Random.Range(0f, 360f);
                //Generate LOD random number based on grass number
                int GrassLod = Helpers.RandomInt(2, GrassNumber, Seed);

                //---------------------------------------------------------------------------------------------------
                //Instantiate 'base grass batch' holder grass object (parent is set further)
                Transform GB = (Object.Instantiate(OneGrassBatch) as GameObject).transform;
                //Store original grass batch shadow object
                Transform Shadow = GB.FindChild("Shadow");
                //Update shadow local scale according to grass batch mesh
                Shadow.transform.localScale = new Vector3(OneGrassBatchBounds.size.x, 
                                                          OneGrassBatchBounds.size.z, 
                                                          OneGrassBatchBounds.size.y);
                //Add shadow to list
                GrassTransforms.Add(Shadow);

                //Add lod script
                AddImposter(GB, GrassLodDistance, (GrassLod == 0) ? ImpostersClasses.Grass2 : ImpostersClasses.Grass1, false);
                //Place grass object on terrain
                SetTransformOnTerrain(GB, BatchPos, 
                                      0, 
                                      false, 
                                      true, 
                                      OneGrassBatchBounds);
                //Rotate grass object
                GB.Rotate(Vector3.up, RotateAngleY, Space.Self);
                //Find grass batch LOD children
                Transform Child0 = GB.FindChild("Lod_0");
                Transform Child1 = GB.FindChild("Lod_1");

                //Set parent and materials according to random value
                if (GrassLod == 0)
                {
                    //Set parent
                    GB.parent = Grass2T;
                    Child0.renderer.sharedMaterial = GrassColor2Material;
                    Child1.renderer.sharedMaterial = OneGrassColor2Material;
                }
                else
                {
                    //Set parent
                    GB.parent = Grass1T;
                    Child0.renderer.sharedMaterial = GrassColor1Material;
                    Child1.renderer.sharedMaterial = OneGrassColor1Material;
                }

                //Instantiate branch in 50% cases
                bool SpawnBough = Random.Range(0f, 1f) >= 0.5f;

                if (SpawnBough)
                {
                    Transform Bough = (Object.Instantiate(Branch) as GameObject).transform;
                    Bough.position = Child0.position + new Vector3(Random.Range(-3f, 3f), 
                                                                         0, 
                                                                         Random.Range(-3f, 3f));
                    Bough.eulerAngles = Child0.eulerAngles;
                    Bough.Rotate(Vector3.up, Random.Range(0f, 360f), Space.Self);

                    Bough.parent = Child0;
                }
            }
        }

        Grass1T.parent = GrassT;
        Grass2T.parent = GrassT;

        //Batch grass objects parts
        Material GrassShadowMaterial = Resources.Load("Materials/Shadows/Grass_Shadow") as Material;
        string GrassBatchName = "GrassBatchShadows";
        Transform GrassShadowsBatch = new GameObject(GrassBatchName).transform;
        BatchObjectParts(GrassBatchName,
                         GrassTransforms,
                         GrassShadowsBatch,
                         GrassShadowMaterial,
                         MaxShadowsBatchVertsCount);

        Object.DestroyImmediate(OneGrassBatch);
    }
}
