/*
 * On Awake records the vertex count of this object's MeshFilter mesh and recalculates its normals,
 * bounds and tangents.
 */
using UnityEngine;

class MeshCounter : KartMonoBehaviour {


    public int meshCount = 0;
    private Mesh mesh;

    void Awake () {
        mesh = gameObject.GetComponent<MeshFilter>().mesh;
        meshCount = mesh.vertexCount;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.RecalculateTangents();
    }

    void OnDrawGizmos ()
    {
    }
}
