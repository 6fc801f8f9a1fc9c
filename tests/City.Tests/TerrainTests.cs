/*
 * Checks how the graph reshapes the terrain under its roads, cells and nodes, and how paths follow
 * the ground. Heights reads a 257 by 257 height block, and RunToEnd steps a coroutine through to
 * its end at once, so BlendTerrain runs without frames. Whole height arrays are compared to show
 * that blending is repeatable, that a node with no road changes nothing, and that grabbed heights
 * are restored exactly; ContourPathToTerrain and PlotPath are checked for putting points on the
 * ground.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Blending the terrain to the city, and laying paths on it
public class TerrainTests
{
    /// <summary>
    /// Reads 257 by 257 samples from the corner (0, 0); the tests compare these arrays whole.
    /// </summary>
    private static float[,] Heights(CiDyGraph graph) => graph.terrain.terrainData.GetHeights(0, 0, 257, 257);

    private static void RunToEnd(IEnumerator coroutine)
    {
        // Each MoveNext runs the coroutine to its next yield; what it yields is ignored, so any
        // wait it asks for is skipped.
        while (coroutine.MoveNext())
        {
        }
    }

    [Fact]
    public void BlendTerrainFlattensUnderTheCityAndLeavesFarGroundAlone()
    {
        CiDyGraph graph = City.Blocks(2, 2);
        CiDyDesigner designer = new GameObject("Designer").AddComponent<CiDyDesigner>();
        // The designer is handed over so that its blendProgress can be read after blending.
        graph.GrabDesigner(designer);
        // The road V0V1 raised 3 above the ground, as a bridge deck would be
        Mesh mesh = graph.roads[0].GetComponent<MeshFilter>().sharedMesh;
        // The lifted vertices are assigned back to the road's mesh, so the blend has to follow the
        // mesh rather than the original ground.
        mesh.vertices = mesh.vertices.Select(x => x + Vector3.up * 3f).ToArray();
        Vector3 deck = mesh.vertices[10];
        float far = City.OnTerrain(450f, 450f).y;

        RunToEnd(graph.BlendTerrain());

        // The ground under the lifted vertex ends zBuffer below the deck, to one decimal place.
        Assert.Equal(deck.y - graph.zBuffer, City.OnTerrain(deck.x, deck.z).y, 1);
        // The point at (450, 450) lies away from the blocks and keeps its exact height.
        Assert.Equal(far, City.OnTerrain(450f, 450f).y);
        Assert.Equal(100f, designer.blendProgress);
    }

    [Fact]
    public void ANodeWithNoRoadYetIsCountedButNotBlended()
    {
        CiDyGraph graph = City.Blocks(3, 2);
        CiDyDesigner designer = new GameObject("Designer").AddComponent<CiDyDesigner>();
        graph.GrabDesigner(designer);
        RunToEnd(graph.BlendTerrain());
        float[,] withoutIt = Heights(graph);
        // The node is added after the first blend, so only its effect is compared.
        City.Node(graph, 450f, 450f);

        RunToEnd(graph.BlendTerrain());

        // Progress still reaches 100 with the extra node, while the heights stay identical.
        Assert.Equal(100f, designer.blendProgress);
        Assert.Equal(withoutIt, Heights(graph));
    }

    [Fact]
    public void BlendingTwiceOrStepByStepGivesTheSameTerrainAsOneBlend()
    {
        CiDyGraph graph = City.NewGraph(slope: 10f);
        City.Grid(graph, 2, 2);
        // Cells are built first, since BlendCells is counted below.
        graph.UpdateCells(graph.FindCycles());
        RunToEnd(graph.BlendTerrain());
        float[,] once = Heights(graph);

        RunToEnd(graph.BlendTerrain());
        Assert.Equal(once, Heights(graph));

        // Restoring brings back the unblended heights, which differ on this sloped ground.
        graph.RestoreOriginalTerrainHeights();
        Assert.NotEqual(once, Heights(graph));
        // Done step by step, the counts are 9, 8, 4 and 0 for this 2 by 2 graph, and after
        // FlushTerrain the heights match one full blend.
        Assert.Equal(9, graph.CalculateBlendTime());
        Assert.Equal(8, graph.BlendCells());
        Assert.Equal(4, graph.BlendRoads());
        Assert.Equal(0, graph.BlendNodes());
        graph.FlushTerrain();
        Assert.Equal(once, Heights(graph));
    }

    [Fact]
    public void GrabbedHeightsAreRestoredExactly()
    {
        CiDyGraph graph = City.NewGraph(slope: 30f);
        float[,] original = Heights(graph);
        graph.GrabOriginalHeights();

        // Arbitrary values overwrite a 2 by 2 patch so the restore has something to undo.
        graph.terrain.terrainData.SetHeights(100, 40, new float[,] { { 0.9f, 0.1f }, { 0.5f, 0.7f } });
        graph.RestoreOriginalTerrainHeights();

        Assert.Equal(original, Heights(graph));
    }

    [Fact]
    public void ContourPathToTerrainLaysPointsOnTheTerrainAndLeavesOthers()
    {
        CiDyGraph graph = City.NewGraph(slope: 30f);
        // The first two points carry wrong heights of 0 and 500; the third, at x 600, is expected
        // back unchanged with its height of 7.
        List<Vector3> path = new List<Vector3> { new Vector3(100f, 0f, 100f), new Vector3(300f, 500f, 120f), new Vector3(600f, 7f, 100f) };

        // The list is passed by ref and its points are changed in place.
        graph.ContourPathToTerrain(ref path);

        Assert.Equal(City.OnTerrain(100f, 100f), path[0]);
        Assert.Equal(City.OnTerrain(300f, 120f), path[1]);
        Assert.Equal(new Vector3(600f, 7f, 100f), path[2]);
    }

    [Fact]
    public void PlotPathRunsBetweenTheNodesOverTheTerrainByEachSamplingRule()
    {
        CiDyGraph graph = City.NewGraph(slope: 40f);
        CiDyNode a = City.Node(graph, 150f, 100f);
        CiDyNode b = City.Node(graph, 350f, 300f);
        Dictionary<CiDyGraph.HeightSample, List<Vector3>> paths = new Dictionary<CiDyGraph.HeightSample, List<Vector3>>();

        foreach (CiDyGraph.HeightSample rule in new[] { CiDyGraph.HeightSample.EvenElevation, CiDyGraph.HeightSample.MinElevationDiff, CiDyGraph.HeightSample.MinElevation })
        {
            graph.sampleType = rule;
            List<Vector3> path = graph.PlotPath(a, b);
            Assert.Equal(a.position, path[0]);
            Assert.Equal(b.position, path[path.Count - 1]);
            // Every point of every path lies on the terrain to two decimal places.
            Assert.All(path, x => Assert.Equal(City.OnTerrain(x.x, x.z).y, x.y, 2));
            paths[rule] = path;
        }

        // The even climb keeps nearest the straight line; the lowest ground leans down the slope
        float Deviation(List<Vector3> path) => path.Max(x => graph.DistanceToLine(x, a.position, b.position));
        Assert.Equal(paths.Values.Min(Deviation), Deviation(paths[CiDyGraph.HeightSample.EvenElevation]));
        Assert.Equal(paths.Values.Min(x => x.Average(p => p.y)), paths[CiDyGraph.HeightSample.MinElevation].Average(p => p.y));
        // The two elevation rules must produce different paths.
        Assert.NotEqual(paths[CiDyGraph.HeightSample.EvenElevation], paths[CiDyGraph.HeightSample.MinElevationDiff]);
    }
}
