using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state (the active terrain) is shared, so the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

///<summary>
///Does the engine's part as the example does: a terrain on layer "Terrain", and the graph woken on it
///</summary>
internal static class City
{
    // slope: how much of the terrain's 100 height units the ground rises across x
    public static CiDyGraph NewGraph(float slope = 0f)
    {
        GameObject terrainObject = new GameObject("Terrain");
        terrainObject.layer = LayerMask.NameToLayer("Terrain");
        Terrain terrain = terrainObject.AddComponent<Terrain>();
        terrain.terrainData = new TerrainData();
        terrain.terrainData.heightmapResolution = 257;
        terrain.terrainData.size = new Vector3(512f, 100f, 512f);
        float[,] heights = new float[257, 257];
        for (int z = 0; z < 257; z++)
        {
            for (int x = 0; x < 257; x++)
            {
                heights[z, x] = 0.2f + slope * x / 25600f;
            }
        }
        terrain.terrainData.SetHeights(0, 0, heights);
        CiDyGraph graph = new GameObject("Graph").AddComponent<CiDyGraph>();
        graph.GrabDesigner(new GameObject("Designer").AddComponent<CiDyDesigner>());
        return graph;
    }

    public static Vector3 OnTerrain(float x, float z)
    {
        Physics.Raycast(new Vector3(x, 1000f, z), Vector3.down, out RaycastHit hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Terrain"));
        return hit.point;
    }

    public static CiDyNode Node(CiDyGraph graph, float x, float z) => graph.NewMasterNode(OnTerrain(x, z), 5f);

    public static bool Road(CiDyGraph graph, CiDyNode a, CiDyNode b) => graph.ConnectNodes(a, b, 10f, 10, 2);

    // cols x rows nodes 100 apart from (100, 100), joined along the grid lines; node i is at column
    // i % cols, row i / cols
    public static List<CiDyNode> Grid(CiDyGraph graph, int cols, int rows)
    {
        List<CiDyNode> nodes = new List<CiDyNode>();
        for (int i = 0; i < cols * rows; i++)
        {
            nodes.Add(Node(graph, 100f + 100f * (i % cols), 100f + 100f * (i / cols)));
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            if (i % cols < cols - 1)
            {
                Road(graph, nodes[i], nodes[i + 1]);
            }
            if (i + cols < nodes.Count)
            {
                Road(graph, nodes[i], nodes[i + cols]);
            }
        }
        return nodes;
    }

    public static CiDyGraph Blocks(int cols, int rows)
    {
        CiDyGraph graph = NewGraph();
        Grid(graph, cols, rows);
        graph.UpdateCells(graph.FindCycles());
        return graph;
    }

    public static Vector3[] Vertices(GameObject holder) => holder.GetComponent<MeshFilter>().sharedMesh.vertices;

    public static Vector3[] RoadVertices(CiDyGraph graph, string name) => Vertices(graph.roads.Find(x => x.name == name));

    // The signed area on x and z: positive counter-clockwise
    public static float Area(List<Vector3> poly)
    {
        float area = 0f;
        for (int i = 0; i < poly.Count; i++)
        {
            Vector3 nxt = poly[(i + 1) % poly.Count];
            area += poly[i].x * nxt.z - nxt.x * poly[i].z;
        }
        return area / 2f;
    }

    public static List<Vector3> Positions(List<CiDyNode> nodes) => nodes.Select(x => x.position).ToList();
}
