/*
 * Describes one piece of mesh to merge: a source mesh, one submesh, a transform into shared space,
 * a layer and data components to copy. Combine concatenates every per-vertex array in the same
 * instance order, transforming positions, normals and tangents. It shifts each instance's indices
 * by the vertices placed before it, and emits either one strip joined with degenerate indices or a
 * triangle list. SplitIntoMeshInstancesMaxVertices cuts an instance array into consecutive batches
 * under a vertex limit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MeshInstance
{
    private Mesh _mesh;
    private int _subMeshIndex;
    private Matrix4x4 _transform;
    private int _layer;
    private List<DataComponentAccessor> _componentsToCopy = new List<DataComponentAccessor>();

    public MeshInstance(Mesh sourceMesh, int indexSubMesh, Matrix4x4 transform, int layer)
    {
        _mesh = sourceMesh;
        // Clamps the index to the last submesh; for example, 3 on a two-submesh mesh becomes 1.
        _subMeshIndex = Math.Min(indexSubMesh, _mesh.subMeshCount - 1);
        _transform = transform;
        _componentsToCopy = new List<DataComponentAccessor>();
        _layer = layer;
    }

    public MeshInstance(MeshInstance meshInstance, Matrix4x4 transformObj, List<DataComponentAccessor> components, int layer)
    {
        _mesh = meshInstance._mesh;
        _subMeshIndex = meshInstance._subMeshIndex;
        // This matrix order applies the source instance's own transform first, then transformObj.
        _transform = transformObj * meshInstance._transform;
        _layer = meshInstance.Layer;
        if (components == null)
        {
            _componentsToCopy = new List<DataComponentAccessor>();
        }
        else
        {
            // The caller's list is stored as given, not copied, so later changes to it show here.
            _componentsToCopy = components;
        }
    }

    public int Layer
    {
        get { return _layer; }
    }

    public bool HasComponents()
    {
        if (_componentsToCopy == null)
        {
            return false;
        }

        return _componentsToCopy.Count > 0;
    }

    public void CopyComponentsToGameObject(GameObject go)
    {
        foreach (DataComponentAccessor component in _componentsToCopy)
        {
            // Each component is added by its type's full name, fetched again by type, and then has
            // its data copied from the stored component.
            go.AddComponent(component.GetType().ToString());
            DataComponentAccessor dataObject = (DataComponentAccessor)(go.GetComponent(component.GetType()));
            DataComponentAccessor.CopyAttributes(dataObject, component);
        }
    }

    public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
    {
        // calculate vertex and index count for new mesh

        int vertexCount = 0;
        int indexCount = 0;
        int stripCount = 0;

        foreach (MeshInstance combine in combines)
        {
            if (combine._mesh)
            {
                vertexCount += combine._mesh.vertexCount;

                if (generateStrips)
                {
                    int count = combine._mesh.GetTriangleStrip(combine._subMeshIndex).Length;

                    if (count != 0)
                    {
                        // Joining strips needs degenerate indices: 2 when the running length is
                        // even, 3 when it is odd, so the next strip starts at an even position and
                        // keeps its winding. Example: strips of 5 then 4 give 5 + 3 + 4 = 12.
                        if (stripCount != 0)
                        {
                            // if odd add three so we we aren't have strips in the wrong direction
                            if ((stripCount & 1) == 1)
                            {
                                stripCount += 3;
                            }
                            else
                            {
                                stripCount += 2; // add two to create degenerate
                            }
                        }

                        stripCount += count;
                    }
                    else
                    {
                        // One instance without a strip switches the whole result to a triangle
                        // list, including instances already counted.
                        generateStrips = false; // can't generate them this object isn't compatable
                    }
                }
            }
        }


        // This only logs; the mesh is still built.
        if (vertexCount >= 65000)
        {
            Debug.LogError("Too many vertices to combine! (" + vertexCount + ")");
        }

        if (!generateStrips)
        {
            foreach (MeshInstance combine in combines)
            {
                if (combine._mesh)
                {
                    // Only the chosen submesh's triangles are used, though every vertex of the
                    // mesh is copied.
                    indexCount += combine._mesh.GetTriangles(combine._subMeshIndex).Length;
                }
            }
        }


        Vector3[] vertices = new Vector3[vertexCount];
        Vector3[] normals = new Vector3[vertexCount];
        Vector4[] tangents = new Vector4[vertexCount];
        Color[] colors = new Color[vertexCount];
        Vector2[] uv = new Vector2[vertexCount];
        Vector2[] uv1 = new Vector2[vertexCount];


        int offset;

        // Each attribute pass resets offset and walks the instances in the same order, skipping
        // null meshes, so a vertex gets the same slot in every array.
        offset = 0;

        foreach (MeshInstance combine in combines)
        {
            if (combine._mesh)
            {
                Copy(combine._mesh.vertexCount, combine._mesh.vertices, vertices, ref offset, combine._transform);
            }
        }

        offset = 0;

        foreach (MeshInstance combine in combines)
        {
            if (combine._mesh)
            {
                Matrix4x4 trans = combine._transform;
                // Normals use the inverse transpose so they stay perpendicular to surfaces under
                // non-uniform scale, and they are renormalised afterwards.
                trans = trans.inverse.transpose;

                CopyNormal(combine._mesh.vertexCount, combine._mesh.normals, normals, ref offset, trans);
            }
        }

        offset = 0;

        foreach (MeshInstance combine in combines)
        {
            if (combine._mesh)
            {
                Matrix4x4 trans = combine._transform;
                trans = trans.inverse.transpose;

                CopyTangents(combine._mesh.vertexCount, combine._mesh.tangents, tangents, ref offset, trans);
            }
        }


        offset = 0;

        foreach (MeshInstance combine in combines)
        {
            if (combine._mesh)
            {
                // The copy helpers advance offset by the mesh's vertex count even when its source
                // array is shorter, such as a mesh with no colors. Those slots keep default
                // values, and later meshes stay aligned.
                CopyColors(combine._mesh.vertexCount, combine._mesh.colors, colors, ref offset);
            }
        }

        offset = 0;


        foreach (MeshInstance combine in combines)
        {
            if (combine._mesh)
            {
                Copy(combine._mesh.vertexCount, combine._mesh.uv, uv, ref offset);
            }
        }

        offset = 0;


        foreach (MeshInstance combine in combines)
        {
            if (combine._mesh)
            {
                Copy(combine._mesh.vertexCount, combine._mesh.uv1, uv1, ref offset);
            }
        }

        int indexOffset;

        //indices		
        int index = 0;
        int stripIndex = 0;

        indexOffset = 0;

        int[] triangles = new int[indexCount];
        int[] strips = new int[stripCount];

        foreach (MeshInstance combine in combines)
        {
            if (combine._mesh)
            {
                if (generateStrips)
                {
                    int[] inds = combine._mesh.GetTriangleStrip(combine._subMeshIndex);

                    if (stripIndex != 0)
                    {
                        if ((stripIndex & 1) == 1)
                        {
                            // At an odd position, repeat the last index, then the new strip's
                            // first index twice. Example: after a 5-index strip, slots 5, 6 and 7
                            // hold the join and the new strip begins at 8.
                            strips[stripIndex] = strips[stripIndex - 1];
                            strips[stripIndex + 1] = inds[0] + indexOffset;
                            strips[stripIndex + 2] = inds[0] + indexOffset;
                            stripIndex += 3;
                        }
                        else
                        {
                            // At an even position, repeat the last index and then the new strip's
                            // first index.
                            strips[stripIndex] = strips[stripIndex - 1];
                            strips[stripIndex + 1] = inds[0] + indexOffset;
                            stripIndex += 2;
                        }
                    }

                    for (int i = 0; i < inds.Length; i++)
                    {
                        strips[i + stripIndex] = inds[i] + indexOffset;
                    }

                    stripIndex += inds.Length;
                }
                else
                {
                    int[] inds = combine._mesh.GetTriangles(combine._subMeshIndex);
                    for (int i = 0; i < inds.Length; i++)
                    {
                        triangles[i + index] = inds[i] + indexOffset;
                    }

                    index += inds.Length;
                }

                // Indices of later instances point past the vertices already placed; for example,
                // after a 100-vertex mesh, index 0 of the next mesh becomes 100.
                indexOffset += combine._mesh.vertexCount;
            }
        }

        Mesh mesh = new Mesh();
        mesh.name = "Combined Mesh";

        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.colors = colors;
        mesh.uv = uv;
        mesh.uv1 = uv1;
        mesh.tangents = tangents;


        if (generateStrips)
        {
            // The result has a single submesh, index 0, whichever index form was chosen.
            mesh.SetTriangleStrip(strips, 0);
        }
        else
        {
            mesh.triangles = triangles;
        }


        return mesh;
    }

    private static void Copy(int vertexcount, Vector3[] src, Vector3[] dst, ref int offset, Matrix4x4 transform)
    {
        for (int i = 0; i < src.Length; i++)
        {
            // Positions use MultiplyPoint so the transform's translation applies; normals and
            // tangents use MultiplyVector, which ignores it.
            dst[i + offset] = transform.MultiplyPoint(src[i]);
        }

        offset += vertexcount;
    }

    private static void CopyNormal(int vertexcount, Vector3[] src, Vector3[] dst, ref int offset,
                                   Matrix4x4 transform)
    {
        for (int i = 0; i < src.Length; i++)
        {
            dst[i + offset] = transform.MultiplyVector(src[i]).normalized;
        }

        offset += vertexcount;
    }

    private static void Copy(int vertexcount, Vector2[] src, Vector2[] dst, ref int offset)
    {
        for (int i = 0; i < src.Length; i++)
        {
            dst[i + offset] = src[i];
        }

        offset += vertexcount;
    }

    private static void CopyColors(int vertexcount, Color[] src, Color[] dst, ref int offset)
    {
        for (int i = 0; i < src.Length; i++)
        {
            dst[i + offset] = src[i];
        }

        offset += vertexcount;
    }

    private static void CopyTangents(int vertexcount, Vector4[] src, Vector4[] dst, ref int offset,
                                     Matrix4x4 transform)
    {
        for (int i = 0; i < src.Length; i++)
        {
            Vector4 p = src[i];
            Vector3 temp = new Vector3(p.x, p.y, p.z);
            temp = transform.MultiplyVector(temp).normalized;

            // The w component, which Unity uses as the tangent's handedness sign, is kept
            // unchanged.
            dst[i + offset] = new Vector4(temp.x, temp.y, temp.z, p.w);
        }
        offset += vertexcount;
    }


    public static List<MeshInstance[]> SplitIntoMeshInstancesMaxVertices(MeshInstance[] instances, int maxVertices)
    {
        List<MeshInstance[]> splits = new List<MeshInstance[]>();
        int start = 0;
        int vertexCount = 0;

        for (int i = 0; i < instances.Length; i++)
        {
            int extraVertices = instances[i]._mesh.vertexCount;

            // Because of >=, a batch closes before it would reach maxVertices, and the current
            // instance opens the next batch. Example with limit 1000 and counts 400, 400, 300: the
            // third count brings the total to 1100, so instances 0 and 1 form a batch and the next
            // starts at 300.
            if (vertexCount + extraVertices >= maxVertices)
            {
                Debug.Log("SplitIntoMeshInstancesMaxVertices: split at (" + start + "-" + i + ")/" + instances.Length);

                int length = i - start;
                MeshInstance[] split = new MeshInstance[length];
                Array.Copy(instances, start, split, 0, length);
                splits.Add(split);
                vertexCount = extraVertices;
                start = i;
            }
            else
            {
                vertexCount += extraVertices;
            }
        }

        // The open batch is added after the loop, so the list holds at least one array; an empty
        // input gives one empty array.
        int last = instances.Length - start;
        MeshInstance[] lastArray = new MeshInstance[last];
        Array.Copy(instances, start, lastArray, 0, last);
        splits.Add(lastArray);

        return splits;
    }
}
