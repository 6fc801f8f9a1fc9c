/*
 * Tests that build a city graph through City (a flat terrain, nodes 100 apart on a grid, and roads
 * between them) and then check the cells made for its blocks and the lots cut from a block. Most
 * results are checked by their geometry in the x-z plane: points inside outlines, distances to
 * side lines and signed areas from City.Area. The lot tests share one 82 by 82 square from Block,
 * and AssertLots checks each lot list against that same square. The cell tests also call
 * UpdateCells, DestroyRoad, the per-node and per-road refresh, and then the graphics and clear
 * calls, and check which holders survive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Cells on the blocks, their sidewalks, lots and buildings
public class CellTests
{
    /// <summary>
    /// Point-in-outline test on x and z through CiDyUtils.PointInsidePolygon; the tests use it for
    /// centroids and cell positions.
    /// </summary>
    private static bool Inside(List<Vector3> poly, Vector3 point) => CiDyUtils.PointInsidePolygon(poly, point);

    // A block of 82 x 82 as lot corner nodes, counter-clockwise
    private static List<CiDyNode> Block(CiDyGraph graph)
    {
        // Going counter-clockwise on x and z gives City.Area a positive result of 82 * 82 = 6724.
        Vector3[] corners = { new Vector3(0f, 0f, 0f), new Vector3(82f, 0f, 0f), new Vector3(82f, 0f, 82f), new Vector3(0f, 0f, 82f) };
        List<CiDyNode> block = corners.Select(x => graph.NewNode("V0", x, 0)).ToList();
        // Every node of the block is marked as a corner before it is passed to the subdivision
        // calls.
        block.ForEach(x => x.isCorner = true);
        return block;
    }

    // Every lot lies in the block, has a side on the block's outline, and no lot's middle lies in another
    private static void AssertLots(List<List<CiDyNode>> lots)
    {
        // The same square as Block, as plain positions, used for the bounds and the total area.
        List<Vector3> block = new List<Vector3> { new Vector3(0f, 0f, 0f), new Vector3(82f, 0f, 0f), new Vector3(82f, 0f, 82f), new Vector3(0f, 0f, 82f) };
        Assert.True(lots.Count > 4);
        List<List<Vector3>> prints = lots.ConvertAll(City.Positions);
        foreach (List<Vector3> lot in prints)
        {
            // The 0.01 slack lets corners that land on the block's edge by float rounding still
            // pass.
            Assert.All(lot, x => Assert.True(x.x >= -0.01f && x.x <= 82.01f && x.z >= -0.01f && x.z <= 82.01f));
            // An edge lies on the outline when both of its ends are within 0.01 of the same side
            // line: x = 0, z = 0, x = 82 or z = 82.
            bool OnOutline(Vector3 a, Vector3 b) => (a.x < 0.01f && b.x < 0.01f) || (a.z < 0.01f && b.z < 0.01f) || (a.x > 81.99f && b.x > 81.99f) || (a.z > 81.99f && b.z > 81.99f);
            Assert.Contains(lot, x => OnOutline(x, lot[(lot.IndexOf(x) + 1) % lot.Count]));
            // The lists are compared by reference, so a lot is never tested against its own
            // centroid.
            Assert.DoesNotContain(prints, x => x != lot && Inside(x, CiDyUtils.FindCentroid(lot)));
        }
        // Signed areas are summed, so counter-clockwise lots that overlap would push the total
        // past 6724.1 and fail.
        Assert.True(prints.Sum(x => City.Area(x)) <= City.Area(block) + 0.1f);
    }

    [Fact]
    public void UpdateCellsMakesACellPerBlockWithSidewalksCornerWalksLotsAndBuildings()
    {
        // Three columns by two rows of nodes make two 100 by 100 blocks, so two cells are
        // expected.
        CiDyGraph graph = City.Blocks(3, 2);

        Assert.Equal(2, graph.cells.Count);
        foreach (CiDyCell cell in graph.cells)
        {
            List<Vector3> block = City.Positions(cell.cycleNodes);
            Assert.True(Inside(block, cell.transform.position));
            Assert.Same(graph.cellsHolder.transform, cell.holder.transform.parent);
            Assert.Equal("Cell", cell.holder.tag);
            Assert.True(graph.IsBoundaryNode(cell, cell.cycleNodes[2]));
            Assert.Equal(4, cell.sideWalkHolders.Length);
            for (int j = 0; j < 4; j++)
            {
                // The sidewalk runs along side j, between the road's edge and the block
                Vector3[] walk = City.Vertices(cell.sideWalkHolders[j]).Select(x => x + cell.transform.position).ToArray();
                Assert.Equal(4, walk.Length);
                Assert.Equal(cell.sideWalkWidth, Vector3.Distance(walk[0], walk[1]), 3);
                // Distance from walk[1] to the line of block side j, to one decimal.
                Assert.Equal(5f + cell.sideWalkWidth, graph.DistanceToLine(walk[1], cell.cycleNodes[j].position, cell.cycleNodes[(j + 1) % 4].position), 1);
                Assert.NotEmpty(City.Vertices(cell.sideWalkHolders[j].transform.Find("CornerWalk" + j).gameObject));
            }
            Assert.True(cell.cidyLots.Count > 4);
            Assert.All(cell.cidyLots, x => Assert.True(Inside(block, CiDyUtils.FindCentroid(x.lotPrint))));
            // Under the graph's default building type every lot gets a building; the industrial
            // test below shows the empty case.
            Assert.All(cell.cidyLots, x => Assert.False(x.empty));
        }
        // In the 3 by 2 grid node 0 is at (100, 100) and node 2 is at (300, 100), and no block
        // holds both, so cell 0 cannot count both as boundary nodes.
        Assert.False(graph.IsBoundaryNode(graph.cells[0], graph.masterGraph[2]) && graph.IsBoundaryNode(graph.cells[0], graph.masterGraph[0]));
    }

    [Fact]
    public void SubdivideLotsCutsABlockIntoLotsOnTheRoad()
    {
        CiDyGraph graph = City.NewGraph();

        AssertLots(graph.SubdivideLots(Block(graph), 30f, 30f));
    }

    [Fact]
    public void ABlockThatFitsOneLotStaysOneLot()
    {
        CiDyGraph graph = City.NewGraph();
        List<CiDyNode> block = Block(graph);
        // Scaling by 25/82 gives a 25 by 25 block, smaller than the 30 by 30 lot size, so exactly
        // one lot comes back.
        block.ForEach(x => x.position *= 25f / 82f);

        Assert.Single(graph.SubdivideLots(block, 30f, 30f));
    }

    [Fact]
    public void SubdivideLots2CutsABlockIntoLotsOnTheRoad()
    {
        CiDyGraph graph = City.NewGraph();

        AssertLots(graph.SubdivideLots2(Block(graph), 30f, 30f));
    }

    [Fact]
    public void LotsAndGreenSpaceTogetherCoverTheBlock()
    {
        CiDyGraph graph = City.NewGraph();
        // Both lists start null and are filled through ref by the subdivision calls; the NotEmpty
        // checks below depend on that.
        List<List<CiDyNode>> green = null;
        List<List<CiDyNode>> green2 = null;

        List<List<CiDyNode>> lots = graph.SubdivideLots(Block(graph), 30f, 30f, ref green);
        List<List<CiDyNode>> lots2 = graph.SubdivideLots2(Block(graph), 30f, 30f, ref green2);

        AssertLots(lots);
        AssertLots(lots2);
        Assert.NotEmpty(green);
        Assert.NotEmpty(green2);
        // Lots and green space are compared to 6724 at zero decimal places, so their signed areas
        // must add to the whole block within rounding.
        Assert.Equal(82f * 82f, lots.Concat(green).Sum(x => City.Area(City.Positions(x))), 0);
        Assert.Equal(82f * 82f, lots2.Concat(green2).Sum(x => City.Area(City.Positions(x))), 0);
    }

    [Fact]
    public void UpdateCellsKeepsTheCellsOfCyclesThatStayAndDropsTheOthers()
    {
        CiDyGraph graph = City.Blocks(3, 2);
        // A copy is kept, because graph.cells may be changed in place by the next update.
        List<CiDyCell> before = new List<CiDyCell>(graph.cells);

        graph.UpdateCells(graph.FindCycles());
        // Unchanged cycles must leave the same cells, in the same order.
        Assert.Equal(before, graph.cells);

        // Without the road between them the two blocks are one
        graph.DestroyRoad("V1V4");
        graph.UpdateCells(graph.FindCycles());
        // The merged block is the outer ring V0 V1 V2 V5 V4 V3, so six nodes.
        Assert.Equal(6, Assert.Single(graph.cells).cycleNodes.Count);
        // Both old cells' holders must now compare equal to null, as destroyed objects do.
        Assert.True(before[0].holder == null && before[1].holder == null);

        City.Road(graph, graph.masterGraph[1], graph.masterGraph[4]);
        graph.UpdateCells(graph.FindCycles());
        Assert.Equal(2, graph.cells.Count);
    }

    [Fact]
    public void RefreshingCellsOnANodeOrRoadRebuildsOnlyThoseCellsWithoutLeftovers()
    {
        CiDyGraph graph = City.Blocks(3, 2);
        // Node 0 at (100, 100) is a corner of the left block only.
        CiDyNode corner = graph.masterGraph[0];
        GameObject[] leftWalks = graph.cells.Find(x => x.cycleNodes.Contains(corner)).sideWalkHolders;
        GameObject[] rightWalks = graph.cells.Find(x => !x.cycleNodes.Contains(corner)).sideWalkHolders;
        int leftLots = graph.cells.Find(x => x.cycleNodes.Contains(corner)).cidyLots.Count;

        // The corner moves to (80, 80), keeping its height.
        corner.MoveNode(corner.position + new Vector3(-20f, 0f, -20f));
        graph.UpdateNodesCell(corner);

        CiDyCell left = graph.cells.Find(x => x.cycleNodes.Contains(corner));
        Assert.All(leftWalks, x => Assert.True(x == null));
        Assert.Equal(4, left.sideWalkHolders.Length);
        Assert.True(left.cidyLots.Count >= leftLots);
        // Some lot must reach x below 100, into the ground the moved corner opened up.
        Assert.Contains(left.cidyLots, x => x.lotPrint.Any(p => p.x < 100f));
        // The right cell does not hold the moved node, so it must keep the very same sidewalk
        // objects.
        Assert.Equal(rightWalks, graph.cells.Find(x => !x.cycleNodes.Contains(corner)).sideWalkHolders);

        // The road V1V4 borders both blocks, so refreshing its cells also replaces the right
        // cell's sidewalks.
        graph.UpdateRoadCell(graph.roads.Find(x => x.name == "V1V4").GetComponent<CiDyRoad>());
        Assert.All(rightWalks, x => Assert.True(x == null));
        graph.RegenerateCells();
        Assert.All(graph.cells, x => Assert.Equal(4, x.sideWalkHolders.Length));
    }

    [Fact]
    public void ACellTypeWithNoPrefabsLeavesItsLotsEmpty()
    {
        CiDyGraph graph = City.NewGraph();
        City.Grid(graph, 2, 2);
        // With the type set to Industrial and no industrial prefabs, lots are made but none gets a
        // building.
        graph.buildingType = CiDyGraph.BuildingType.Industrial;
        graph.industrialPrefabs = new GameObject[0];

        graph.UpdateCells(graph.FindCycles());

        CiDyCell cell = Assert.Single(graph.cells);
        Assert.Equal(CiDyCell.BuildingType.Industrial, cell.buildingType);
        Assert.NotEmpty(cell.cidyLots);
        Assert.All(cell.cidyLots, x => Assert.True(x.empty));
    }

    [Fact]
    public void CellGraphicsHideAndShowAndClearCellsRemovesThem()
    {
        CiDyGraph graph = City.Blocks(2, 2);
        CiDyCell cell = graph.cells[0];

        graph.DisableCellGraphics();
        Assert.All(cell.sideWalkHolders, x => Assert.False(x.activeSelf));
        graph.EnableCellGraphics();
        Assert.All(cell.sideWalkHolders, x => Assert.True(x.activeSelf));

        // Clearing must empty the list and destroy the cell's holder and its sidewalks.
        graph.ClearCells();
        Assert.Empty(graph.cells);
        Assert.True(cell.holder == null);
        Assert.All(cell.sideWalkHolders, x => Assert.True(x == null));
    }
}
