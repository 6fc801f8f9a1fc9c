// The start: does the engine's part (a terrain, the graph component woken by the engine), then
// builds a small city as the designer would and prints what each step gave.
using System;
using System.Collections.Generic;
using UnityEngine;

// A terrain with some relief on layer "Terrain", made active
GameObject terrainObject = new GameObject("Terrain");
terrainObject.layer = LayerMask.NameToLayer("Terrain");
Terrain terrain = terrainObject.AddComponent<Terrain>();
terrain.terrainData = new TerrainData();
terrain.terrainData.heightmapResolution = 257;
terrain.terrainData.size = new Vector3(512f, 100f, 512f);
float[,] relief = new float[257, 257];
for (int z = 0; z < 257; z++)
{
    for (int x = 0; x < 257; x++)
    {
        relief[z, x] = 0.2f + 0.05f * (float)(Math.Sin(x / 20.0) * Math.Cos(z / 25.0));
    }
}
terrain.terrainData.SetHeights(0, 0, relief);

// The graph, woken by the engine, and the designer handed to it
CiDyGraph graph = new GameObject("CiDyGraph").AddComponent<CiDyGraph>();
CiDyDesigner designer = new GameObject("CiDyDesigner").AddComponent<CiDyDesigner>();
graph.GrabDesigner(designer);
Console.WriteLine("Started: holders " + graph.cellsHolder.name + ", " + graph.boundaryHolder.name + ", " + graph.secondaryRdHolder.name + ", " + graph.nodeHolder.name
    + "; node prefab " + graph.nodePrefab.name + "; terrain " + (graph.terrain != null) + "; road mask " + (int)graph.roadMask);

// The designer's click: a point on the terrain under (x, z)
Vector3 OnTerrain(float x, float z)
{
    Physics.Raycast(new Vector3(x, 1000f, z), Vector3.down, out RaycastHit hit, Mathf.Infinity, graph.roadMask);
    return hit.point;
}

// A grid of 3 x 3 nodes, 100 apart
List<CiDyNode> grid = new List<CiDyNode>();
for (int row = 0; row < 3; row++)
{
    for (int col = 0; col < 3; col++)
    {
        Vector3 point = OnTerrain(150f + col * 100f, 150f + row * 100f);
        if (graph.NodePlacement(point))
        {
            CiDyNode node = graph.NewMasterNode(point, 5f);
            grid.Add(node);
            Console.WriteLine("Placed " + node.name + " at " + node.position + " under " + node.nodeObject.transform.parent.gameObject.name + ", tag " + node.graphicTransform.gameObject.tag);
        }
    }
}
Console.WriteLine("A node 30 from V0 may be placed: " + graph.NodePlacement(OnTerrain(180f, 150f)));

// Roads along the grid lines
for (int i = 0; i < grid.Count; i++)
{
    if (i % 3 < 2)
    {
        graph.ConnectNodes(grid[i], grid[i + 1], 10f, 10, 2);
    }
    if (i < 6)
    {
        graph.ConnectNodes(grid[i], grid[i + 3], 10f, 10, 2);
    }
}
Console.WriteLine("Connecting V0 and V1 again: " + graph.ConnectNodes(grid[0], grid[1], 10f, 10, 2) + " (a duplicate)");
// A dead end from V8 along knots to a new node
graph.CreateRoadFromKnots(grid[8], new List<Vector3> { grid[8].position, OnTerrain(390f, 400f), OnTerrain(420f, 440f) }, 10f, 5f, 10, 2);
foreach (GameObject road in graph.roads)
{
    Console.WriteLine("Road " + road.name + " under " + road.transform.parent.gameObject.name + ": " + road.GetComponent<MeshFilter>().sharedMesh.vertices.Length + " vertices, width " + road.GetComponent<CiDyRoad>().width);
}
Console.WriteLine(graph.masterGraph.Count + " nodes, " + graph.graphEdges.Count + " edges, " + graph.roads.Count + " roads");

// The city blocks
List<List<CiDyNode>> cycles = graph.FindCycles();
foreach (List<CiDyNode> cycle in cycles)
{
    Console.WriteLine("Block " + string.Join(" ", cycle.ConvertAll(x => x.name)));
}
graph.drawFilaments = true;
graph.drawEdges = true;
// The engine's frame draws the edges (green) and the filaments (white)
graph.gameObject.SendMessage("LateUpdate");

// Cells on the blocks: sidewalks, lots and buildings
graph.UpdateCells(cycles);
foreach (CiDyCell cell in graph.cells)
{
    Console.WriteLine("Cell at " + cell.transform.position + ": " + cell.sideWalkHolders.Length + " sidewalks, " + cell.cidyLots.Count + " lots, "
        + cell.cidyLots.FindAll(x => !x.empty).Count + " with a building");
}

// Blend the terrain to the city, as the engine runs the coroutine frame by frame
CiDyRoad firstRoad = graph.roads[0].GetComponent<CiDyRoad>();
Vector3 underRoad = (firstRoad.nodeA.position + firstRoad.nodeB.position) / 2f;
Vector3 underNode = grid[4].position;
Vector3 underLot = CiDyUtils.FindCentroid(graph.cells[0].cidyLots[0].lotPrint, true);
Vector3 farAway = new Vector3(40f, 0f, 480f);
Vector3[] samples = { underRoad, underNode, underLot, farAway };
string Heights() => string.Join(", ", Array.ConvertAll(samples, x => OnTerrain(x.x, x.z).y.ToString("F2")));
Console.WriteLine("Heights under road " + graph.roads[0].name + ", node V4, a lot, far away: " + Heights());
System.Collections.IEnumerator blend = graph.BlendTerrain();
List<float> progress = new List<float>();
while (blend.MoveNext())
{
    progress.Add(designer.blendProgress);
}
Console.WriteLine("Blend progress: " + string.Join(" ", progress));
Console.WriteLine("Heights after the blend: " + Heights() + " (the road's surface there: " + firstRoad.GetComponent<MeshFilter>().sharedMesh.vertices[12].y.ToString("F2") + ")");

// A path over the terrain between two nodes, by each height sampling rule
foreach (CiDyGraph.HeightSample rule in Enum.GetValues(typeof(CiDyGraph.HeightSample)))
{
    graph.sampleType = rule;
    List<Vector3> path = graph.PlotPath(grid[0], grid[8]);
    Console.WriteLine("Path V0 to V8 by " + rule + ": " + path.Count + " points, from " + path[0] + " to " + path[path.Count - 1]);
}

// Edit the graph: move the centre node, once too close to V1 and once a little, then remove a road
CiDyNode centre = grid[4];
Console.WriteLine("Moving V4 next to V1: " + graph.MovedNode(ref centre, OnTerrain(250f, 180f)) + ", V4 stays at " + centre.position);
string RoadEnds(string roadName)
{
    Vector3[] vertices = graph.roads.Find(x => x.name == roadName).GetComponent<MeshFilter>().sharedMesh.vertices;
    return (vertices[0] + vertices[1]) / 2f + " to " + (vertices[vertices.Length - 2] + vertices[vertices.Length - 1]) / 2f;
}
Console.WriteLine("Road V1V4 runs from " + RoadEnds("V1V4"));
Console.WriteLine("Moving V4 by (10, 15): " + graph.MovedNode(ref centre, OnTerrain(260f, 265f)) + ", V4 now at " + centre.position + ", its object at " + centre.nodeObject.transform.position);
Console.WriteLine("Road V1V4 now runs from " + RoadEnds("V1V4"));
Console.WriteLine("The cells on V4 now sit at " + string.Join(", ", graph.cells.ConvertAll(x => x.transform.position)));
graph.DestroyRoad("V7V8");
Console.WriteLine("Removed road V7V8: " + graph.roads.Count + " roads, " + graph.graphEdges.Count + " edges, V7 joins " + string.Join(" ", grid[7].adjacentNodes.ConvertAll(x => x.name)));
