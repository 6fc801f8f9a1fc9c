/*
 * Checks graph setup and construction: what Awake creates, how master nodes are placed and named,
 * how connecting nodes builds edges and road meshes, when connections are refused, how edges are
 * named and tested for crossings, roads built from knot lists, and two geometry helpers. Each test
 * starts from City.NewGraph, sometimes on a sloped terrain, and places nodes at plain x and z
 * positions. The refusal tests check the whole graph state after each attempt, so a refused call
 * must leave no half-made edge, road or adjacency.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Starting the graph, placing nodes, connecting them, roads from knots, geometry
public class GraphTests
{
    [Fact]
    public void AwakeStartsTheGraphWithHoldersMasksPrefabsAndTerrain()
    {
        CiDyGraph graph = City.NewGraph();

        // All four holders must be direct children of the graph's own transform.
        foreach (GameObject holder in new[] { graph.cellsHolder, graph.boundaryHolder, graph.secondaryRdHolder, graph.nodeHolder })
        {
            Assert.Same(graph.transform, holder.transform.parent);
        }
        Assert.Equal("RoadHolder", graph.boundaryHolder.name);
        Assert.Equal("NodePrefab", graph.nodePrefab.name);
        // Each mask is a single bit: roadMask selects only the Terrain layer and roadMask2 only
        // the Road layer.
        Assert.Equal(1 << LayerMask.NameToLayer("Terrain"), (int)graph.roadMask);
        Assert.Equal(1 << LayerMask.NameToLayer("Road"), (int)graph.roadMask2);
        Assert.Same(Terrain.activeTerrain, graph.terrain);
        Assert.Single(graph.downtownPrefabs);
        Assert.Single(graph.industrialPrefabs);
        Assert.Single(graph.residentialPrefabs);
    }

    [Fact]
    public void NewMasterNodePlacesNamedTaggedScaledNodesUnderNodeHolder()
    {
        CiDyGraph graph = City.NewGraph();
        Vector3 point = City.OnTerrain(100f, 100f);

        // NodePlacement only checks the point; NewMasterNode creates the node, and its second
        // argument becomes the uniform scale of the node's graphic.
        Assert.True(graph.NodePlacement(point));
        CiDyNode first = graph.NewMasterNode(point, 5f);
        CiDyNode second = City.Node(graph, 200f, 100f);

        // Names count up from V0 in creation order, whether the node came from NewMasterNode
        // directly or through City.Node.
        Assert.Equal(new[] { "V0", "V1" }, new[] { first.name, second.name });
        Assert.Equal("V0", first.nodeObject.name);
        Assert.Same(graph.nodeHolder.transform, first.nodeObject.transform.parent);
        Assert.Equal("Node", first.graphicTransform.gameObject.tag);
        Assert.Equal(LayerMask.NameToLayer("Node"), first.graphicTransform.gameObject.layer);
        Assert.Equal(new Vector3(5f, 5f, 5f), first.graphicTransform.localScale);
        Assert.Equal(point, first.nodeObject.transform.position);
        Assert.Equal(new[] { first, second }, graph.masterGraph);
    }

    [Fact]
    public void NodePlacementRefusesANodeExactlyNodeSpacingAway()
    {
        CiDyGraph graph = City.NewGraph();
        graph.NewMasterNode(new Vector3(100f, 0f, 100f), 5f);

        // With the node at x 100, a point at x 150 is exactly the spacing away and is refused,
        // while 150.1 passes, so the distance must be strictly greater than the spacing.
        Assert.False(graph.NodePlacement(new Vector3(150f, 0f, 100f)));
        Assert.True(graph.NodePlacement(new Vector3(150.1f, 0f, 100f)));
    }

    [Fact]
    public void ConnectNodesLinksTheNodesAndBuildsTheRoadOnTheTerrain()
    {
        // The slope makes the check that road centres follow the ground meaningful.
        CiDyGraph graph = City.NewGraph(slope: 20f);
        CiDyNode a = City.Node(graph, 100f, 100f);
        CiDyNode b = City.Node(graph, 200f, 100f);

        Assert.True(City.Road(graph, a, b));

        Assert.Contains(b, a.adjacentNodes);
        Assert.Contains(a, b.adjacentNodes);
        Assert.Equal("V0V1", Assert.Single(graph.graphEdges).name);
        GameObject road = Assert.Single(graph.roads);
        Assert.Equal("V0V1", road.name);
        Assert.Same(graph.boundaryHolder.transform, road.transform.parent);
        Assert.Equal("Road", road.tag);
        Vector3[] vertices = City.Vertices(road);
        Assert.True(vertices.Length >= 20);
        // Vertices come in pairs, one on each side of the road, so the loop steps by two and
        // compares each pair.
        for (int i = 0; i < vertices.Length; i += 2)
        {
            // Pairs across the road, one road width apart, the centre on the sloped terrain
            Assert.Equal(10f, Vector3.Distance(vertices[i], vertices[i + 1]), 3);
            Vector3 centre = (vertices[i] + vertices[i + 1]) / 2f;
            Assert.Equal(City.OnTerrain(centre.x, centre.z).y, centre.y, 1);
        }
        // Connecting also gives the end node a non-empty mesh.
        Assert.NotEmpty(a.mFilter.sharedMesh.vertices);
    }

    [Fact]
    public void EachRefusedConnectionLeavesTheGraphUnchanged()
    {
        CiDyGraph graph = City.NewGraph();
        CiDyNode a = City.Node(graph, 100f, 100f);
        CiDyNode b = City.Node(graph, 300f, 100f);
        CiDyNode c = City.Node(graph, 300f, 115f);
        CiDyNode d = City.Node(graph, 200f, 50f);
        CiDyNode e = City.Node(graph, 200f, 200f);
        // Only a to b succeeds; every refused case below is measured against this one road.
        Assert.True(City.Road(graph, a, b));

        // A duplicate, nodes 15 apart with roads 10 wide, an angle of about 4 degrees at a from either end, a crossing
        List<(CiDyNode, CiDyNode)> refused = new List<(CiDyNode, CiDyNode)> { (b, a), (b, c), (a, c), (c, a), (d, e) };
        // The state is checked again after each attempt, so a refusal that changed anything fails
        // on the next pass.
        foreach ((CiDyNode from, CiDyNode to) in refused)
        {
            Assert.False(City.Road(graph, from, to));
            Assert.Single(graph.graphEdges);
            Assert.Single(graph.roads);
            Assert.Equal(new[] { b }, a.adjacentNodes);
            Assert.Equal(new[] { a }, b.adjacentNodes);
            Assert.Empty(c.adjacentNodes);
            Assert.Empty(d.adjacentNodes);
        }
    }

    [Fact]
    public void AnEdgeHasTheSameNameFromEitherEnd()
    {
        CiDyGraph graph = City.NewGraph();
        // NewNode takes the name directly, so the names can be chosen to test naming; the zero
        // positions do not matter here.
        CiDyNode a = graph.NewNode("V12", Vector3.zero, 0);
        CiDyNode b = graph.NewNode("V3", Vector3.zero, 0);

        Assert.Equal(new CiDyEdge(a, b).name, new CiDyEdge(b, a).name);
        // Node names that share digits, V12 with V3 against V1 with V23, must still give different
        // edge names.
        Assert.NotEqual(new CiDyEdge(a, b).name, new CiDyEdge(graph.NewNode("V1", Vector3.zero, 0), graph.NewNode("V23", Vector3.zero, 0)).name);
    }

    [Fact]
    public void EdgeIntersectionLetsRoadsMeetAtASharedNodeButNotCross()
    {
        CiDyGraph graph = City.NewGraph();
        CiDyNode a = City.Node(graph, 100f, 100f);
        CiDyNode b = City.Node(graph, 300f, 100f);
        CiDyNode c = City.Node(graph, 200f, 200f);
        CiDyNode d = City.Node(graph, 200f, 20f);
        City.Road(graph, a, b);

        // b to c starts at b, an end of the existing road, so meeting at a shared node is not a
        // crossing.
        Assert.False(graph.EdgeIntersection(new CiDyEdge(b, c)));
        // c at (200, 200) to d at (200, 20) crosses a to b at (200, 100).
        Assert.True(graph.EdgeIntersection(new CiDyEdge(c, d)));
        // Given a list, only the listed edges are tested: the graph's own edges give a crossing,
        // an empty list gives none.
        Assert.True(graph.EdgeIntersection(new CiDyEdge(c, d), new List<CiDyEdge>(graph.graphEdges)));
        Assert.False(graph.EdgeIntersection(new CiDyEdge(c, d), new List<CiDyEdge>()));
    }

    [Fact]
    public void CreateRoadFromKnotsBuildsRoadsToNewNodesAndBetweenNodes()
    {
        CiDyGraph graph = City.NewGraph();
        CiDyNode a = City.Node(graph, 100f, 100f);
        CiDyNode b = City.Node(graph, 300f, 100f);
        List<Vector3> bend = new List<Vector3> { a.position, City.OnTerrain(150f, 200f), City.OnTerrain(250f, 250f) };

        // Starting at an existing node, this overload creates a new node at the last knot, which
        // becomes V2.
        graph.CreateRoadFromKnots(a, bend, 10f, 5f, 10, 2);
        Assert.True(graph.CreateRoadFromKnots(a, b, new List<Vector3> { a.position, City.OnTerrain(200f, 60f), b.position }, 10f, 5f, 10, 2));
        // The same pair in reverse is refused as a duplicate.
        Assert.False(graph.CreateRoadFromKnots(b, a, new List<Vector3> { b.position, a.position }, 10f, 5f, 10, 2));
        // With only knots, both ends become new nodes, V3 and V4.
        graph.CreateRoadFromKnots(new List<Vector3> { City.OnTerrain(400f, 300f), City.OnTerrain(400f, 450f) }, 10f, 5f, 10, 2);

        Assert.Equal(new[] { "V0", "V1", "V2", "V3", "V4" }, graph.masterGraph.ConvertAll(x => x.name));
        Assert.Equal(bend[2], graph.masterGraph[2].position);
        Assert.Equal(new[] { "V0V2", "V0V1", "V3V4" }, graph.roads.ConvertAll(x => x.name));
        Assert.Equal(new[] { graph.masterGraph[2], b }, a.adjacentNodes);
        Assert.Equal(new[] { graph.masterGraph[4] }, graph.masterGraph[3].adjacentNodes);
        // Only V0V1 is in graphEdges: the node-to-node overload adds an edge and a road, while the
        // other two overloads add roads without graph edges.
        Assert.Equal("V0V1", Assert.Single(graph.graphEdges).name);
        // The bent road passes its middle knot
        Vector3[] vertices = City.RoadVertices(graph, "V0V2");
        // 5.01 is half of the 10-wide road plus a little room for rounding, so some road vertex
        // lies within half a width of the middle knot.
        Assert.Contains(vertices, x => Vector3.Distance(x, bend[1]) <= 5.01f);
    }

    [Fact]
    public void GeometryChecksCompareVectorsAndMeasureTheDistanceToALine()
    {
        CiDyGraph graph = City.NewGraph();

        Assert.True(graph.SameVector3s(new Vector3(1f, 2f, 3f), new Vector3(1f, 2f, 3f)));
        // A difference of 0.01 in y is enough to count as different.
        Assert.False(graph.SameVector3s(new Vector3(1f, 2f, 3f), new Vector3(1f, 2.01f, 3f)));
        // The y of 50 is ignored, so the distance is measured in the x-z plane, and the 3.333
        // offset comes back as 3.33, rounded to two places.
        Assert.Equal(3.33f, graph.DistanceToLine(new Vector3(10f, 50f, 3.333f), new Vector3(0f, 0f, 0f), new Vector3(100f, 0f, 0f)));
        // The line runs along z at x = -5, so the origin lies 5 from it.
        Assert.Equal(5f, graph.DistanceToLine(new Vector3(0f, 0f, 0f), new Vector3(-5f, 0f, 10f), new Vector3(-5f, 0f, -10f)));
    }
}
