/*
 * Exercises the graph's edit operations: moving a node, refusing moves, destroying a node or a
 * road, clearing everything, scaling and toggling node graphics, and the per-frame debug drawing.
 * Each test builds its own graph through the City helpers, makes one or a few edits, then checks
 * masterGraph, roads, graphEdges and cells and the Unity objects behind them. Destroyed objects
 * are checked with == null, which relies on Unity's equality for destroyed objects. Snapshot turns
 * the visible state into one string so that a refused edit can be compared before and after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Moving and removing, the node graphics, the debug drawing
public class EditTests
{
    // What a user sees of the graph: node positions and links, roads and their meshes, cells
    private static string Snapshot(CiDyGraph graph)
    {
        // Each node contributes its name, its stored position, its GameObject's position and its
        // neighbours' names, so a move that updated only the data, only the object, or the links
        // changes the string.
        IEnumerable<string> nodes = graph.masterGraph.Select(x => x.name + x.position + x.nodeObject.transform.position + string.Join(",", x.adjacentNodes.Select(n => n.name)));
        IEnumerable<string> roads = graph.roads.Select(x => x.name + string.Join("", City.Vertices(x)));
        // A rebuilt cell gets new sidewalk holders with new hash codes, so it differs from the old
        // cell even at the same position.
        IEnumerable<string> cells = graph.cells.Select(x => x.transform.position + string.Join("", x.sideWalkHolders.Select(w => w.GetHashCode())));
        // Edge names are added apart from road names because graphEdges and roads are separate
        // lists that an edit could leave out of step.
        return string.Join("|", nodes.Concat(roads).Concat(graph.graphEdges.Select(x => x.name)).Concat(cells));
    }

    [Fact]
    public void MovedNodeMovesTheNodeReplotsItsRoadsAndRebuildsItsCells()
    {
        CiDyGraph graph = City.Blocks(3, 3);
        CiDyNode centre = graph.masterGraph[4];
        Vector3[] neighbourMesh = graph.masterGraph[1].mFilter.sharedMesh.vertices;
        // The old holders are kept so that after the move each one can be checked as destroyed,
        // which shows the cell was rebuilt.
        GameObject[] walks = graph.cells[0].sideWalkHolders;
        Vector3 target = City.OnTerrain(220f, 230f);

        // centre is passed by ref, so the asserts below read the node through whatever reference
        // MovedNode leaves in it.
        Assert.True(graph.MovedNode(ref centre, target));

        Assert.Equal(target, centre.position);
        Assert.Equal(target, centre.nodeObject.transform.position);
        foreach (CiDyNode other in centre.adjacentNodes)
        {
            Vector3[] road = City.RoadVertices(graph, new CiDyEdge(centre, other).name);
            // The first cross pair of each road touching the node must be centred on the target,
            // so every such road was re-plotted from the new position.
            Assert.Equal(target, (road[0] + road[1]) / 2f);
        }
        Assert.NotEqual(neighbourMesh, graph.masterGraph[1].mFilter.sharedMesh.vertices);
        Assert.All(walks, x => Assert.True(x == null));
    }

    [Fact]
    public void EachRefusedMoveLeavesEverythingAsItWas()
    {
        CiDyGraph graph = City.Blocks(3, 2);
        // tail hangs off masterGraph[2] and lone sits on its own road, so each of the three moves
        // below is refused by a different rule.
        CiDyNode tail = City.Node(graph, 450f, 100f);
        City.Road(graph, graph.masterGraph[2], tail);
        CiDyNode lone = City.Node(graph, 250f, 400f);
        City.Road(graph, lone, City.Node(graph, 250f, 480f));
        string before = Snapshot(graph);

        // Angles: V4's roads seen from far beyond V1; spacing: next to V5; crossing: the tail's road over V4V5
        CiDyNode centre = graph.masterGraph[4];
        Assert.False(graph.MovedNode(ref centre, new Vector3(200f, 0f, -300f)));
        Assert.False(graph.MovedNode(ref lone, new Vector3(280f, 0f, 230f)));
        Assert.False(graph.MovedNode(ref tail, new Vector3(200f, 0f, 300f)));

        // One comparison covers all three refusals, so any partial change left by one of them
        // makes the strings differ.
        Assert.Equal(before, Snapshot(graph));
    }

    [Fact]
    public void DestroyMasterNodeRemovesTheNodeItsRoadsAndEdges()
    {
        CiDyGraph graph = City.NewGraph();
        List<CiDyNode> grid = City.Grid(graph, 3, 2);
        CiDyNode centre = grid[1];

        graph.DestroyMasterNode(centre);

        Assert.DoesNotContain(centre, graph.masterGraph);
        Assert.True(centre == null);
        // The names are sorted before comparing, so the order in which roads stay in the list does
        // not matter.
        Assert.Equal(new[] { "V0V3", "V2V5", "V3V4", "V4V5" }, graph.roads.ConvertAll(x => x.name).OrderBy(x => x));
        Assert.Equal(4, graph.graphEdges.Count);
        // The survivors' adjacency lists lose the removed node and keep their remaining neighbours
        // in order.
        Assert.Equal(new[] { grid[3] }, grid[0].adjacentNodes);
        Assert.Equal(new[] { grid[3], grid[5] }, grid[4].adjacentNodes);
    }

    [Fact]
    public void DestroyRoadRemovesOneRoadAndItsEdgeAndUnlinksItsNodes()
    {
        CiDyGraph graph = City.NewGraph();
        List<CiDyNode> grid = City.Grid(graph, 2, 2);
        GameObject road = graph.roads.Find(x => x.name == "V0V1");

        // DestroyRoad takes the road's name rather than its two nodes.
        graph.DestroyRoad("V0V1");

        Assert.True(road == null);
        Assert.Equal(3, graph.roads.Count);
        Assert.DoesNotContain(graph.graphEdges, x => x.name == "V0V1");
        Assert.Equal(3, graph.graphEdges.Count);
        Assert.Equal(new[] { grid[2] }, grid[0].adjacentNodes);
        Assert.Equal(new[] { grid[3] }, grid[1].adjacentNodes);
    }

    [Fact]
    public void ClearGraphLeavesNothingAndCountsFromV0Again()
    {
        CiDyGraph graph = City.Blocks(2, 2);
        graph.CreateRoadFromKnots(new List<Vector3> { City.OnTerrain(400f, 300f), City.OnTerrain(400f, 450f) }, 10f, 5f, 10, 2);
        // The objects are collected before clearing, because once the lists are emptied they can
        // no longer be reached.
        List<GameObject> objects = graph.roads.Concat(graph.masterGraph.Select(x => x.nodeObject)).Concat(graph.cells.Select(x => x.holder)).ToList();

        graph.ClearGraph();

        Assert.Empty(graph.masterGraph);
        Assert.Empty(graph.roads);
        Assert.Empty(graph.graphEdges);
        Assert.Empty(graph.cells);
        Assert.All(objects, x => Assert.True(x == null));
        // The next node is named V0 again, so ClearGraph also resets the counter behind node
        // names.
        Assert.Equal("V0", City.Node(graph, 100f, 100f).name);
    }

    [Fact]
    public void NodeGraphicsScaleHideAndShow()
    {
        CiDyGraph graph = City.NewGraph();
        List<CiDyNode> grid = City.Grid(graph, 2, 1);

        graph.ChangeNodeScale(2.5f);
        Assert.All(grid, x => Assert.Equal(new Vector3(2.5f, 2.5f, 2.5f), x.graphicTransform.localScale));
        // Disabling acts on each node's whole GameObject, which is checked through activeSelf.
        graph.DisableNodeGraphics();
        Assert.All(grid, x => Assert.False(x.nodeObject.activeSelf));
        graph.EnableNodeGraphics();
        Assert.All(grid, x => Assert.True(x.nodeObject.activeSelf));
    }

    [Fact]
    public void LateUpdateDrawsEdgesFilamentsAndCyclesAsTheFlagsSay()
    {
        CiDyGraph graph = City.NewGraph();
        List<CiDyNode> grid = City.Grid(graph, 2, 2);
        City.Road(graph, grid[3], City.Node(graph, 300f, 300f));
        // FindCycles runs first so that drawCycles has cycles to draw.
        graph.FindCycles();
        TextWriter console = Console.Out;
        // Frame captures everything written to the console during one LateUpdate and then puts the
        // previous writer back.
        string Frame()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            graph.gameObject.SendMessage("LateUpdate");
            Console.SetOut(console);
            return output.ToString();
        }
        // Counts the lines that start with DrawLine and contain the colour's text, so each colour
        // stands for one kind of drawing.
        int Lines(string frame, Color color) => frame.Split('\n').Count(x => x.StartsWith("DrawLine") && x.Contains(color.ToString()));

        Assert.Equal("", Frame());
        graph.drawEdges = true;
        string edges = Frame();
        graph.drawFilaments = true;
        string filaments = Frame();
        graph.drawEdges = false;
        graph.drawCycles = true;
        string cycles = Frame();

        // Five green lines: the four grid roads plus the added road. Turning on filaments adds one
        // white line, and with only drawCycles on the frame holds three blue lines and nothing
        // else.
        Assert.Equal((5, 0, 0), (Lines(edges, Color.green), Lines(edges, Color.white), Lines(edges, Color.blue)));
        Assert.Equal((5, 1, 0), (Lines(filaments, Color.green), Lines(filaments, Color.white), Lines(filaments, Color.blue)));
        Assert.Equal((0, 0, 3), (Lines(cycles, Color.green), Lines(cycles, Color.white), Lines(cycles, Color.blue)));
    }
}
