/*
 * Splits every submesh under the given objects into its own GameObject, groups those pieces by
 * material, destroys the source objects, and then static-batches each non-transparent group. All
 * new objects end up under a "Meshes" child of cont: transparent pieces directly, batched pieces
 * under a nested "Batch" child. SeparatedMesh builds each piece, and the outer method owns the
 * grouping and parenting.
 */
using UnityEngine;
using System.Collections.Generic;

static class BatchUtils
{
    internal static void BatchGoWithMultipleMaterials(GameObject[] gos, Transform cont)
    {
        // Keyed by material reference, so pieces from different source objects that share one
        // material land in the same group and are combined together.
        Dictionary<Material, List<GameObject>> materialGoDictionary = new Dictionary<Material, List<GameObject>>();
        Transform contMeshes = new GameObject("Meshes").transform;
        contMeshes.SetParent(cont);

        foreach (var go in gos)
        {
            var filters = go.GetComponentsInChildren<MeshFilter>();
            foreach (var filter in filters)
            {
                var render = filter.GetComponent<MeshRenderer>();

                // One piece per material slot: a renderer with three materials yields three
                // separate GameObjects, one per submesh index.
                for (int i = 0; i < render.sharedMaterials.Length; ++i)
                {
                    if (materialGoDictionary.ContainsKey(render.sharedMaterials[i]) == false)
                    {
                        materialGoDictionary.Add(render.sharedMaterials[i],new List<GameObject>());
                    }

                    materialGoDictionary[render.sharedMaterials[i]].Add(SeparatedMesh(filter, render, i));
                }
            }
            // Destroy master item
            GameObject.Destroy(go);
        }
        
        // Batch meshes
        Transform contBatch = new GameObject("Batch").transform;
        contBatch.SetParent(contMeshes);
       
        foreach (var group in materialGoDictionary)
        {
            // Groups whose shader RenderType tag is Transparent are only reparented and left
            // unbatched; every other group is handed to static batching.
            if (group.Key.GetTag("RenderType", true) == "Transparent")
            {
                foreach (var go in group.Value)
                {
                    go.transform.SetParent(contMeshes);
                }
            }
            else
            {
                // Batch static
                StaticBatchingUtility.Combine(group.Value.ToArray(), contBatch.gameObject);

                // Restore parent
                foreach (var go in group.Value)
                {
                    go.transform.SetParent(contBatch);
                }
            }
        }
    }

    /// <summary>
    /// Copies the source's world position and rotation but only its local scale, then extracts one
    /// submesh as a standalone mesh.
    /// </summary>
    private static GameObject SeparatedMesh(MeshFilter filterFrom, MeshRenderer renderFrom, int submesh)
    {
        GameObject go = new GameObject(filterFrom.name);

        MeshFilter filterTo = go.AddComponent<MeshFilter>();
        MeshRenderer renderTo = go.AddComponent<MeshRenderer>();
        go.transform.localScale = filterFrom.transform.localScale;
        go.transform.rotation = filterFrom.transform.rotation;
        go.transform.position = filterFrom.transform.position;

        CombineInstance ci = new CombineInstance();
        ci.mesh = filterFrom.sharedMesh;
        ci.subMeshIndex = submesh;
        ci.transform = Matrix4x4.identity;

        Mesh combine = new Mesh();
        // With useMatrices false the identity transform is ignored and vertices stay in the source
        // mesh's own space, which the copied transform then places; mergeSubMeshes true leaves the
        // new mesh with a single submesh.
        combine.CombineMeshes(new CombineInstance[] { ci }, true, false);
        filterTo.mesh = combine;
        renderTo.material = renderFrom.sharedMaterials[submesh];
        return go;
    }
}
