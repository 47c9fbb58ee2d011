/*
 * Builds and places flat panels that the interface camera, Main.InterfaceCamera, looks at.
 * InstantiateInterfacePlane makes a mesh object on the "Interface" layer. InstantiateInterfaceText
 * gives it a text material that draws one texture twice, the second copy shifted to act as a
 * shadow. UpdateInterfacePlane puts a panel at a viewport point and turns it toward the camera. It
 * then measures the panel's on-screen size with GetBoundsBordersInViewport and GetBoundsCorners,
 * and rescales it to the requested size. UpdateTextPlane shows or hides a TextPlane and, while it
 * is shown, places it again.
 */
using UnityEngine;

public class InterfaceHelpers : MonoBehaviour {

    /// <summary>
    /// Projects all eight corners of b into viewport space and keeps the smallest and largest x and
    /// y. The result packs left, right, bottom and top into x, y, z and w. Because the bounds start
    /// at the infinities, the first corner always replaces them.
    /// </summary>
    public static Vector4 GetBoundsBordersInViewport(Bounds b, Camera cam) {
        float left, right, bottom, top;
        left = float.PositiveInfinity;
        right = float.NegativeInfinity;
        bottom = float.PositiveInfinity;
        top = float.NegativeInfinity;
        Vector3[] corners = GetBoundsCorners(b);
        for (int i = 0; i < corners.Length; i++) {

            Vector3 p = cam.WorldToViewportPoint(corners[ i ]);
            if (p.x < left) {
                left = p.x;
            }
            if (p.x > right) {
                right = p.x;
            }
            if (p.y < bottom) {
                bottom = p.y;
            }
            if (p.y > top) {
                top = p.y;
            }
        }
        return new Vector4(left, right, bottom, top);
    }

    /// <summary>
    /// The bits of i choose the signs: bit 1 makes x positive, bit 2 makes y positive and bit 0
    /// makes z positive. For example, i = 5 (binary 101) gives the offset (-e.x, +e.y, +e.z).
    /// </summary>
    public static Vector3[] GetBoundsCorners(Bounds b) {
        Vector3[] corners = new Vector3[8];
        Vector3 center = b.center;
        Vector3 e = b.size * 0.5f;

        for (int i = 0; i < corners.Length; i++) {
            Vector3 off = Vector3.zero;
            if (i == 0) {
                off = new Vector3(-e.x, -e.y, -e.z);
            } else if (i == 1) {
                off = new Vector3(-e.x, -e.y, e.z);
            } else if (i == 2) {
                off = new Vector3(e.x, -e.y, -e.z);
            } else if (i == 3) {
                off = new Vector3(e.x, -e.y, e.z);
            } else if (i == 4) {
                off = new Vector3(-e.x, e.y, -e.z);
            } else if (i == 5) {
                off = new Vector3(-e.x, e.y, e.z);
            } else if (i == 6) {
                off = new Vector3(e.x, e.y, -e.z);
            } else if (i == 7) {
                off = new Vector3(e.x, e.y, e.z);
            }
            corners[ i ] = center + off;
        }
        return corners;
    }

    public static GameObject InstantiateInterfacePlane(string name) {
        GameObject gp = new GameObject(name);
        MeshFilter mf = gp.gameObject.AddComponent<MeshFilter>();
        gp.gameObject.AddComponent<MeshRenderer>();

        mf.mesh = Main.InterfacePlaneMesh;
        gp.layer = LayerMask.NameToLayer("Interface");

        // Each call creates its own Material, so planes do not share color or texture changes.
        Material mat = new Material(Main.InterfaceTextureShader);
        gp.renderer.material = mat;
        return gp;
    }

    public static Transform InstantiateInterfaceText(string pName, string text, Main.TextPlane tp, Color c) {
        GameObject gp = InstantiateInterfacePlane("InterfacePlane");

        Material mat = new Material(Main.InterfaceTextShader);
        mat.color = c;

        Texture2D text_tex = TextToTexture.InstantiateTextTexture(text, tp.tResolution, tp.textAnchor);

        mat.SetTexture("_MainTex", text_tex);
        // The main slot and the shadow slot hold the same texture; only the offset set below tells
        // the shadow apart.
        mat.SetTexture("_ShadowTex", text_tex);

        Destroy(gp.renderer.sharedMaterial);
        gp.renderer.material = mat;

        if (pName != string.Empty) {
            gp.name = pName;
        }
        // The shadow shift shrinks as resolution grows. For example, a tResolution of 256 gives
        // 2.56 / 256 = 0.01 in UV units.
        float offset = 2.56f / tp.tResolution;
        mat.SetTextureOffset("_ShadowTex", new Vector2(-offset, offset));

        return gp.transform;
    }

    public static void UpdateInterfaceTextTexture(Main.TextPlane t, string text, Color c, Texture2D TextTexture = null) {
        if (t.tPlane != null) {
            Material mat = t.tPlane.renderer.sharedMaterial;
            Destroy(mat.mainTexture);
            mat.mainTexture = null;
            mat.SetTexture("_ShadowTex", null);

            Texture2D text_tex = null;

            // With no prebuilt texture, a new one is rendered from text using the plane's
            // resolution and anchor. The shadow offset set at creation stays unchanged.
            if (TextTexture == null) {
                text_tex = TextToTexture.InstantiateTextTexture(text, t.tResolution, t.textAnchor);
            } else {
                text_tex = TextTexture;
            }
            mat.SetTexture("_MainTex", text_tex);
            mat.color = c;
            mat.SetTexture("_ShadowTex", text_tex);
        }
    }

    public static void UpdateInterfacePlane(Transform gp, Vector2 p, Vector2 s, float zOffset) {
        // Depth is the near clip plane plus zOffset, so zOffset sets how far in front of the
        // camera the panel sits; p is in viewport units.
        gp.position = Main.InterfaceCamera.ViewportToWorldPoint(new Vector3(p.x, p.y, Main.InterfaceCamera.nearClipPlane + zOffset));

        Helpers.LookAtCameraWithConstantView(ref gp, Main.InterfaceCamera);

        // The panel is measured after it has turned to face the camera, because its projected size
        // depends on its orientation.
        Vector4 bounds = GetBoundsBordersInViewport(gp.renderer.bounds, Main.InterfaceCamera);
        float width = bounds.y - bounds.x;
        float height = bounds.w - bounds.z;
        // The panel is scaled in proportion to the mismatch. For example, a requested width of 0.2
        // against a measured 0.1 doubles localScale.x; the z scale stays unchanged.
        if ((!Mathf.Approximately(s.x, width)) || (!Mathf.Approximately(s.y, height))) {
            gp.localScale = new Vector3(gp.localScale.x * (s.x / width), gp.localScale.y * (s.y / height), gp.localScale.z);
        }
    }

    public static void UpdateInterfaceTextPlane(Main.TextPlane tp, Vector2 p, Vector2 s, float zOffset) {
        InterfaceHelpers.UpdateInterfacePlane(tp.tPlane, p, s, zOffset);
    }

    public static void UpdateTextPlane(Main.TextPlane t, bool a, Vector2 p) {
        t.tPlane.gameObject.SetActive(a);

        // After SetActive(a), activeSelf equals a, so the panel is placed only when it is shown.
        if (t.tPlane.gameObject.activeSelf) {
            t.tPosition = p;
            // The height is tSize times ResolutionAspect. For example, tSize 0.1 with an aspect of
            // 1.5 gives a viewport size of (0.1, 0.15), placed 10 units past the near plane.
            UpdateInterfaceTextPlane(t, t.tPosition, new Vector2(t.tSize, t.tSize * Main.ResolutionAspect), 10);
        }
    }
}
