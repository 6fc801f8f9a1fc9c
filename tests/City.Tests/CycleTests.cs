/*
 * Tests of how the road graph is split into blocks, through graph.FindCycles and through
 * CiDyMCB.ExtractCells, which returns the minimal cycles and fills a list passed by ref with
 * filaments: dead ends and bridges. Graphs come from City, and node names V0, V1 and so on follow
 * creation order, as the expected name lists assume. Cycles are compared by their names, sorted
 * when the starting node does not matter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The city blocks, as minimal cycles and filaments of the road graph
public class CycleTests
{
    private static List<string> Names(List<CiDyNode> nodes) => nodes.ConvertAll(x => x.name);

    [Fact]
    public void FindCyclesReturnsEveryBlockOfAGridWoundTheSameWay()
    {
        CiDyGraph graph = City.NewGraph();
        // Three columns by four rows of nodes make 2 x 3 = 6 blocks of 100 by 100.
        List<CiDyNode> grid = City.Grid(graph, 3, 4);
        List<List<CiDyNode>> filaments = new List<List<CiDyNode>>();

        List<List<CiDyNode>> cycles = graph.FindCycles();

        Assert.Equal(6, cycles.Count);
        Assert.All(cycles, x => Assert.Equal(4, x.Count));
        // Every area being +10000 means every cycle runs counter-clockwise on x and z.
        Assert.All(cycles, x => Assert.Equal(10000f, City.Area(City.Positions(x)), 0));
        // Sorting the names makes each key independent of where the cycle starts, so six distinct
        // keys mean no block is found twice.
        Assert.Equal(6, cycles.Select(x => string.Join(" ", Names(x).OrderBy(n => n))).Distinct().Count());
        // V0 (100, 100), V1 (200, 100), V4 (200, 200), V3 (100, 200): this exact start and order.
        Assert.Contains(cycles, x => Names(x).SequenceEqual(new[] { "V0", "V1", "V4", "V3" }));
        Assert.All(cycles.SelectMany(x => x), x => Assert.Contains(x, graph.masterGraph));
        CiDyMCB.ExtractCells(graph.masterGraph, ref filaments);
        Assert.Empty(filaments);
    }

    [Fact]
    public void DeadEndsAndBridgesAreFilamentsAndInNoCycle()
    {
        CiDyGraph graph = City.NewGraph();
        List<CiDyNode> left = City.Grid(graph, 2, 2);
        CiDyNode[] right = { City.Node(graph, 350f, 100f), City.Node(graph, 450f, 100f), City.Node(graph, 450f, 200f), City.Node(graph, 350f, 200f) };
        for (int i = 0; i < 4; i++)
        {
            City.Road(graph, right[i], right[(i + 1) % 4]);
        }
        // left[3] is V3 at (200, 200) and right[3] is V7 at (350, 200), so this road is a bridge
        // between the two blocks.
        City.Road(graph, left[3], right[3]);
        CiDyNode tip = City.Node(graph, 100f, 300f);
        City.Road(graph, left[2], tip);
        // V9 has no road, and neither expected filament includes it.
        City.Node(graph, 300f, 450f);
        List<List<CiDyNode>> filaments = new List<List<CiDyNode>>();

        List<List<CiDyNode>> cycles = CiDyMCB.ExtractCells(graph.masterGraph, ref filaments);

        Assert.Equal(2, cycles.Count);
        Assert.DoesNotContain(cycles.SelectMany(x => x), x => x == tip);
        List<string> paths = filaments.ConvertAll(x => string.Join(" ", Names(x).OrderBy(n => n)));
        Assert.Equal(new[] { "V2 V8", "V3 V7" }, paths.OrderBy(x => x));
    }

    [Fact]
    public void ARoadIntoABlockIsAFilamentAndTheBlockStaysACycle()
    {
        CiDyGraph graph = City.NewGraph();
        List<CiDyNode> block = City.Grid(graph, 2, 2);
        // V4 at (160, 150) lies inside the block, so its road from V0 is a dead end within the
        // cycle.
        CiDyNode inside = City.Node(graph, 160f, 150f);
        City.Road(graph, block[0], inside);
        List<List<CiDyNode>> filaments = new List<List<CiDyNode>>();

        List<List<CiDyNode>> cycles = CiDyMCB.ExtractCells(graph.masterGraph, ref filaments);

        Assert.Equal(new[] { "V0", "V1", "V3", "V2" }, Names(Assert.Single(cycles)));
        Assert.Equal(new[] { "V0", "V4" }, Names(Assert.Single(filaments)).OrderBy(x => x));
    }

    [Fact]
    public void ExtractCellsLeavesTheGraphAsItWasAndGivesTheSameCyclesAgain()
    {
        CiDyGraph graph = City.NewGraph();
        City.Grid(graph, 3, 3);
        graph.CreateRoadFromKnots(graph.masterGraph[8], new List<Vector3> { graph.masterGraph[8].position, City.OnTerrain(400f, 400f) }, 10f, 5f, 10, 2);
        // The adjacency lists are copied, so any change made by FindCycles would show against
        // them.
        List<List<CiDyNode>> before = graph.masterGraph.ConvertAll(x => new List<CiDyNode>(x.adjacentNodes));

        List<List<CiDyNode>> first = graph.FindCycles();
        List<List<CiDyNode>> second = graph.FindCycles();

        Assert.Equal(before, graph.masterGraph.ConvertAll(x => x.adjacentNodes));
        Assert.Equal(first.ConvertAll(Names), second.ConvertAll(Names));
    }
}
