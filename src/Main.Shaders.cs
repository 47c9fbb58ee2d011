using UnityEngine;

/// <summary>
/// All the logic here in the partial classes of Main can be called both runtime and before coding in editor.
/// To do that in "Before coding" case you need to check "All editor scripts active" flag of
/// ProceduralGrass_Editor.
/// </summary>
public partial class Main : MonoBehaviour
{
    /// <summary>
    /// Loads all shader's related things
    /// </summary>
    void ShadersLoad()
    {
        InterfaceTextureShader = Shader.Find("InterfaceTexture");
        InterfaceTextureShadowedShader = Shader.Find("InterfaceTextureShadowed");
        InterfaceTextShader = Shader.Find("InterfaceText");
    }
}
