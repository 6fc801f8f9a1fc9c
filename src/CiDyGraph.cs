using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;


    [Serializable]
    public class CiDyGraph : MonoBehaviour
    {
        // Designer settings
        public LayerMask roadMask;
        public LayerMask roadMask2;
        public LayerMask cellMask;
        public bool drawCycles;
        public bool drawEdges;
        public bool drawFilaments;

        public GameObject nodePrefab;
        private CiDyDesigner designer;
        private GameObject curGameObject;
        private RaycastHit hit;
        public int nodeCount, nodeCount2;
        public GameObject cellsHolder, boundaryHolder, secondaryRdHolder, nodeHolder;
        public GameObject pathLightPrefab, stopSignPrefab;
        public string terrainTag = "Terrain";
        public string cellTag = "Cell";
        public string roadTag = "Road";
        public string nodeTag = "Node";

        // Trail that can be shown to draw all the graph edges
        [HideInInspector]
        public List<CiDyEdge> graphEdges = new List<CiDyEdge>(0);

        // Holds all the roads on the terrain
        public List<GameObject> roads = new List<GameObject>(0);

        // Holds all the finished cycles
        private List<List<CiDyNode>> cycles = new List<List<CiDyNode>>(0);

        // Holds all the master nodes of the graph
        [HideInInspector]
        [SerializeField]
        public List<CiDyNode> masterGraph = new List<CiDyNode>(0);

        // Holds the set for all the cycle cells {RUNTIME LIST}
        public List<CiDyCell> cells = new List<CiDyCell>(0);

        // Determines the node spacing
        public float nodeSpacing = 50f;

        // Determines the intersection angle limit
        public float intersectionAngleLimit = 20f;

        public GameObject[] downtownPrefabs = new GameObject[0];
        public GameObject[] industrialPrefabs = new GameObject[0];
        public GameObject[] residentialPrefabs = new GameObject[0];

        public GameObject[] clutterObjectsPrefabs = new GameObject[0];


        public bool useStopSigns = true;

        public enum BuildingType { Downtown, Industrial, Residential }
        public enum HeightSample { EvenElevation, MinElevationDiff, MinElevation }

        // List of Filaments
        private List<List<CiDyNode>> filaments = new List<List<CiDyNode>>(0);

        // List of Cycle Filaments
        private List<List<CiDyNode>> cycleFilaments = new List<List<CiDyNode>>(0);

        // List for test cycle edges
        private List<List<CiDyNode>> curCycleEdges = new List<List<CiDyNode>>(0);

        ////////////////////////
        // TerrainBlend Radius
        public int radius = 11;
        // TerrainBlend Z Buffer
        public float zBuffer = 0.08f;
        // TerrainBlend Edge offset
        public float edgeOffset = 4f;
        // TerrainBlend Smoothness
        public float smoothBorder = 6f;

        // Path Signal Plotter
        private int dSample = 20;
        public float fovRange = 2.5f;
        public int nSample = 20;
        public float devAngle = 45;
        private float dSnap = 5f;

        public float slopeHeight = 1000f;

        // Subdivide lot deviance
        private float lotDeviance = 0.5f;

        // List for the Subdivide Regions
        private List<List<List<CiDyNode>>> regions = new List<List<List<CiDyNode>>>(0);

        //CiDyCell holder
        [HideInInspector]
        public List<List<CiDyNode>> runtimeCycles = new List<List<CiDyNode>>();

        [HideInInspector]
        [SerializeField]
        public float[] originalHeights;

        public BuildingType buildingType;
        public Terrain terrain;
        public int hmWidth;
        public int hmHeight;
        public float blendProgress;
        public int totalProblems;
        int curProblems;

        public HeightSample sampleType;
        private RaycastHit sampleHit;

        private void Awake()
        {
            InitilizeGraph();
        }

        ///<summary>
        ///This function must be called from any external sources
        ///Setups the Graph up for editting in designer
        ///Fills in some data that will be used throughout the graph
        ///</summary>
        ///<remarks>
        ///Must be called first
        ///</remarks>
        public void InitilizeGraph()
        {
            // First check if there is a master graph? if not then we are a clone or main graph
            if (masterGraph == null)
            {
                masterGraph = new List<CiDyNode>(0);
            }

            // First grab the terrain and road layers
            roadMask = 1 << LayerMask.NameToLayer(terrainTag);
            roadMask2 = 1 << LayerMask.NameToLayer(roadTag);
            cellMask = 1 << LayerMask.NameToLayer(cellTag);

            // Create the holders if they are missing
            if (boundaryHolder == null)
            {
                CreateGraphHolders();
            }

            // Define all the building prefabs by loading in from resources folder
            // load downtown prefabs
            if (downtownPrefabs.Length == 0)
            {
                // Cast the resource array to an array of gameobjects
                downtownPrefabs = (from GameObject i in Resources.LoadAll("CiDyResources/DownTownPrefabs", typeof(GameObject)) select i).ToArray<GameObject>();
            }
            // load industrial prefabs
            if (industrialPrefabs.Length == 0)
            {
                industrialPrefabs = (from GameObject i in Resources.LoadAll("CiDyResources/IndustrialPrefabs", typeof(GameObject)) select i).ToArray<GameObject>();
            }
            // load residential prefabs
            if (residentialPrefabs.Length == 0)
            {
                residentialPrefabs = (from GameObject i in Resources.LoadAll("CiDyResources/ResidentialPrefabs", typeof(GameObject)) select i).ToArray<GameObject>();
            }
            // load in the clutter prefabs
            if (clutterObjectsPrefabs.Length == 0)
            {
                clutterObjectsPrefabs = (from GameObject i in Resources.LoadAll("CiDyResources/ClutterPrefabs", typeof(GameObject)) select i).ToArray<GameObject>();
            }

            // load path lights
            if (pathLightPrefab == null)
            {
                pathLightPrefab = (GameObject)Resources.Load("CiDyResources/PathLight", typeof(GameObject));
            }

            // load stop sign
            if (stopSignPrefab == null)
            {
                stopSignPrefab = (GameObject)Resources.Load("CiDyResources/StopSign", typeof(GameObject));
            }

            // Check if there is a terrain in the scene
            terrain = Terrain.activeTerrain;
            // Never left null, so BlendTerrain can test its length to see whether heights have
            // been stored.
            if (originalHeights == null)
            {
                originalHeights = new float[0];
            }
        }

        ///<summary>
        ///Create's all the game object holders for all the nodes, roads, and cells
        ///</summary>
        ///<remarks>
        ///</remarks>
        public void CreateGraphHolders()
        {
            // Create the cellHolder 		
            cellsHolder = new GameObject("CellsHolder");
            cellsHolder.transform.parent = transform;
            cellsHolder.transform.position = transform.position;

            // Create the boundaryHolder
            boundaryHolder = new GameObject("RoadHolder");
            boundaryHolder.transform.parent = transform;
            boundaryHolder.transform.position = transform.position;

            // Create the topRdHolders
            secondaryRdHolder = new GameObject("SecondaryRoads");
            secondaryRdHolder.transform.parent = transform;
            secondaryRdHolder.transform.position = transform.position;

            // Create the nodeHolder
            nodeHolder = new GameObject("NodeHolder");
            nodeHolder.transform.parent = transform;
            nodeHolder.transform.position = transform.position;

            // Open up the prefab node
            nodePrefab = Resources.Load("CiDyResources/NodePrefab", typeof(GameObject)) as GameObject;
        }

        private void LateUpdate()
        {
            if (drawEdges)
            {
                // FOR DEBUGGING PURPOSES
                if (graphEdges.Count > 0)
                {
                    for (int i = 0; i < graphEdges.Count; i++)
                    {
                        CiDyEdge tmp = graphEdges[i];
                        Debug.DrawLine(tmp.v1.position, tmp.v2.position, Color.green);
                    }
                }

                // Draw the filaments
                if (drawFilaments)
                {
                    if (filaments.Count > 0)
                    {
                        for (int i = 0; i < filaments.Count; i++)
                        {
                            List<CiDyNode> filament = filaments[i];
                            for (int j = 0; j < filament.Count - 1; j++)
                            {
                                CiDyNode curNode = filament[j];
                                CiDyNode nxtNode = filament[j + 1];
                                Debug.DrawLine(curNode.position, nxtNode.position, Color.white);
                            }
                        }
                    }
                    if (cycleFilaments.Count > 0)
                    {
                        for (int i = 0; i < cycleFilaments.Count; i++)
                        {
                            List<CiDyNode> cycleFil = cycleFilaments[i];
                            for (int j = 0; j < cycleFil.Count - 1; j++)
                            {
                                Debug.DrawLine(cycleFil[j].position, cycleFil[j + 1].position, Color.red);
                            }
                        }
                    }
                }

                // Draw Subdivided Regions
                if (regions.Count > 0)
                {
                    for (int i = 0; i < regions.Count; i++)
                    {
                        List<List<CiDyNode>> regionList = regions[i];
                        for (int j = 0; j < regionList.Count; j++)
                        {
                            List<CiDyNode> region = regionList[j];
                            for (int g = 0; g < region.Count; g++)
                            {
                                CiDyNode curNode = region[g];
                                CiDyNode nxtNode = curNode.succNode;
                                Debug.DrawLine(curNode.position, nxtNode.position, Color.blue);
                            }
                        }
                    }
                }
            }

            // Draw Cycles always
            if (cycles.Count > 0 && drawCycles)
            {
                for (int i = 0; i < cycles.Count; i++)
                {
                    List<CiDyNode> cycle = cycles[i];
                    for (int j = 0; j < cycle.Count - 1; j++)
                    {
                        Debug.DrawLine(cycle[j].position, cycle[j + 1].position, Color.blue);
                    }
                }
            }
        }

        // GRAPH EDIT FUNCTIONS

        public void GrabDesigner(CiDyDesigner newDesigner)
        {
            designer = newDesigner;
        }

        // Creates all the cycles
        public List<List<CiDyNode>> FindCycles()
        {
            filaments = new List<List<CiDyNode>>();
            cycles = CiDyMCB.ExtractCells(masterGraph, ref filaments);
            return cycles;
        }

        // The following function is going to take a node and see if it exists in the master list
        // it will then try to return the node in the master list if it exists in the master list
        public CiDyNode FindMasterNode(CiDyNode cloneNode)
        {
            for (int i = 0; i < masterGraph.Count; i++)
            {
                if (masterGraph[i].name == cloneNode.name)
                {
                    return masterGraph[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A cycle is identified by its first three node names appearing in a row. The old cycle
        /// found this way is replaced with a copy of newCycle. This reads j + 1 and j + 2 without
        /// wrapping, so the match must not start in the last two slots.
        /// </summary>
        private void FindCycleIndex(ref List<CiDyNode> origCycle, ref List<CiDyNode> newCycle, ref List<List<CiDyNode>> oldCycles)
        {
            bool found = false;
            for (int i = 0; i < oldCycles.Count; i++)
            {
                List<CiDyNode> curOldCycle = oldCycles[i];
                for (int j = 0; j < curOldCycle.Count; j++)
                {
                    CiDyNode curNode = curOldCycle[j];
                    if (curNode.name == origCycle[0].name)
                    {
                        j++;
                        if (curOldCycle[j].name == origCycle[1].name)
                        {
                            j++;
                            if (curOldCycle[j].name == origCycle[2].name)
                            {
                                oldCycles[i] = new List<CiDyNode>(newCycle);
                                found = true;
                                break;
                            }
                        }
                    }
                }
                if (found)
                    break;
            }
        }

        // This function is going to test to see if we can cleanly find a cycle edge
        private bool IsCycleEdge(CiDyEdge testEdge, List<List<CiDyNode>> cycleEdges)
        {
            for (int i = 0; i < cycleEdges.Count; i++)
            {
                List<CiDyNode> curCycle = cycleEdges[i];
                for (int j = 0; j < curCycle.Count; j++)
                {
                    // Create the edge we want to test
                    CiDyNode curNode = curCycle[j];
                    CiDyNode nxtNode = null;
                    if (j == curCycle.Count - 1)
                    {
                        nxtNode = curCycle[0];
                    }
                    else
                    {
                        nxtNode = curCycle[j + 1];
                    }
                    CiDyEdge edge = new CiDyEdge(curNode, nxtNode);
                    if (testEdge.name == edge.name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // This function is going to see if the filament will merge a currently existing cycle
        private bool SameCycle(ref int dir, CiDyNode lastNode, CiDyNode clockWise, CiDyNode counterWise,
        List<List<CiDyNode>> cycleEdges, List<CiDyNode> filament, ref List<CiDyNode> finalCycle, ref List<CiDyNode> origCycle)
        {
            // dir is 1 when the node after lastNode in the cycle is counterWise, and 2 when it is
            // clockWise. A cycle is taken only when both neighbours appear in it and the order is
            // clockwise.
            for (int i = 0; i < cycleEdges.Count; i++)
            {
                List<CiDyNode> curCycle = cycleEdges[i];
                bool tested = false; bool testedClockWise = false;
                bool testedCounterClock = false;
                for (int j = 0; j < curCycle.Count; j++)
                {
                    CiDyNode curNode = curCycle[j];
                    // Quickly test to see that atleast the lastNode shows up
                    if (curNode.name == lastNode.name && tested == false)
                    {
                        tested = true;
                        // Now we found the node look ahead to see if clockwise or counterclockwise is correct
                        CiDyNode testNode = null;
                        if (j == curCycle.Count - 1)
                        {
                            testNode = curCycle[0];
                        }
                        else
                        {
                            testNode = curCycle[j + 1];
                        }
                        if (testNode.name == counterWise.name)
                        {
                            dir = 1;
                        }
                        else if (testNode.name == clockWise.name)
                        {
                            dir = 2;
                        }
                    }
                    // Quickly check for both
                    if (curNode.name == counterWise.name)
                    {
                        testedCounterClock = true;
                    }
                    if (curNode.name == clockWise.name)
                    {
                        testedClockWise = true;
                    }
                }
                if (testedClockWise && testedCounterClock && dir == 2)
                {
                    origCycle = new List<CiDyNode>(curCycle);
                    finalCycle = new List<CiDyNode>(curCycle);
                    return true;
                }
            }
            return false;
        }

        private void ShowCycle(List<CiDyNode> cycle)
        {
            for (int i = 0; i < cycle.Count; i++)
            {

            }
        }

        private void AddFilamentToCycle(List<CiDyNode> cycle, List<CiDyNode> filament)
        {
            // The filament is reversed so it starts at its node on the cycle. Nodes are inserted
            // after that cycle node, and the walk follows the leftmost turn until it returns to
            // the start node.
            filament.Reverse();
            CiDyNode filStartNode = FindMasterNode(filament[0]);
            CiDyNode counterFil = null;
            for (int i = 0; i < cycle.Count; i++)
            {
                CiDyNode curNode = cycle[i];
                if (curNode.name == filStartNode.name)
                {
                    int idx = i + 1;
                    // A two-node filament ending in a dead end is inserted as an out-and-back: the
                    // tip, then the start node again.
                    if (filament.Count == 2 && filament[1].adjacentNodes.Count <= 1)
                    {
                        cycle.Insert(idx, filament[1]);
                        idx++;
                        cycle.Insert(idx, filStartNode);
                        idx++;
                        break;
                    }
                    counterFil = FindMasterNode(filament[1]);
                    cycle.Insert(idx, counterFil);
                    idx++;

                    CiDyNode tmpNode = GetLeftMost(filStartNode, counterFil);
                    bool looping = true;
                    while (looping)
                    {
                        if (tmpNode != null)
                        {
                            if (tmpNode.name != filStartNode.name)
                            {
                                // A dead end is entered and left again through counterFil, so the
                                // cycle runs out to the tip and back.
                                if (tmpNode.adjacentNodes.Count <= 1)
                                {
                                    cycle.Insert(idx, tmpNode);
                                    idx++;
                                    cycle.Insert(idx, counterFil);
                                    idx++;
                                    tmpNode = GetLeftMost(tmpNode, counterFil);
                                }
                                else
                                {
                                    CiDyNode oldFil = counterFil;
                                    counterFil = tmpNode;
                                    cycle.Insert(idx, counterFil);
                                    idx++;
                                    tmpNode = GetLeftMost(oldFil, counterFil);
                                }
                            }
                            else
                            {
                                looping = false;
                                cycle.Insert(idx, filStartNode);
                                idx++;
                                return;
                            }
                        }
                        else
                        {
                            if (counterFil.adjacentNodes.Count <= 1)
                            {
                                cycle.Insert(idx, counterFil);
                                idx++;
                                tmpNode = GetLeftMost(tmpNode, counterFil);
                            }
                            else
                            {
                                Debug.LogError("Cur Node Adj Count > 1 But we still have no nxtNode???");
                                looping = false;
                                break;
                            }
                        }
                    }
                }
            }
        }

        // This function is going to find the nxtNode that is left most of the current
        private CiDyNode GetLeftMost(CiDyNode srcNode, CiDyNode fwdNode)
        {
            CiDyNode leftMostNode = null;
            float leftMostAngleDir = Mathf.Infinity;
            int leftMostIdx = -1;
            // Angles are measured from the incoming direction through 0..360. The sign of the dot
            // product with the right-hand perpendicular decides the side, so the smallest value is
            // the sharpest turn to one side. For example, a neighbour at 90 degrees on the
            // negative side becomes 270.
            Vector3 fwdDir = (fwdNode.position - srcNode.position);
            Vector3 perp = Vector3.Cross(Vector3.up, fwdDir);
            // A node with a single neighbour has nowhere to go but back, so no turn is returned.
            if (fwdNode.adjacentNodes.Count != 1)
            {
                for (int i = 0; i < fwdNode.adjacentNodes.Count; i++)
                {
                    CiDyNode tmpNode = fwdNode.adjacentNodes[i];
                    if (tmpNode.name != srcNode.name)
                    {
                        Vector3 dir = (tmpNode.position - fwdNode.position);
                        float tmpAngle = Vector3.Angle(dir, fwdDir);
                        float signAngle = Mathf.Sign(Vector3.Dot(dir, perp));
                        float tmpAngleDir = tmpAngle;
                        if (signAngle < 0)
                        {
                            tmpAngleDir = 360 - tmpAngleDir;
                        }
                        if (leftMostAngleDir > tmpAngleDir)
                        {
                            leftMostIdx = i;
                            leftMostAngleDir = tmpAngleDir;
                        }
                    }
                }
                if (leftMostIdx != -1)
                {
                    leftMostNode = fwdNode.adjacentNodes[leftMostIdx];
                    return leftMostNode;
                }
            }

            Debug.Log("No Counter ClockWise Found for " + fwdNode.name);
            return null;
        }

        private bool GetCycleEdges(CiDyNode srcNode, CiDyNode fwdNode, ref CiDyNode clockWise, ref CiDyNode counterWise)
        {
            Vector3 fwdDir = fwdNode.position - srcNode.position;
            Vector3 perp = Vector3.Cross(Vector3.up, fwdDir);
            List<CiDyNode> allAngles = new List<CiDyNode>();
            for (int i = 0; i < srcNode.adjacentNodes.Count; i++)
            {
                CiDyNode tmpNode = srcNode.adjacentNodes[i];
                if (tmpNode.name == fwdNode.name)
                {
                    continue;
                }
                Vector3 dir = (tmpNode.position - srcNode.position).normalized;
                float tmpAngle = Vector3.Angle(dir, fwdDir);
                float signAngle = Mathf.Sign(Vector3.Dot(dir, perp));
                float tmpAngleDir = tmpAngle;
                if (signAngle < 0)
                {
                    tmpAngleDir = 360 - tmpAngleDir;
                }
                tmpNode.Angle = tmpAngleDir;
                allAngles.Add(tmpNode);
            }
            // Order By
            allAngles = allAngles.OrderBy(x => x.Angle).ToList();

            // GetCounterClockWiseMost
            for (int i = allAngles.Count - 1; i > 0; i--)
            {
                CiDyNode tmpNode = allAngles[i];
                CiDyEdge tmp = new CiDyEdge(srcNode, tmpNode);
                if (IsCycleEdge(tmp, curCycleEdges))
                {
                    counterWise = tmpNode;
                    break;
                }
            }

            // GetClockWiseMost
            for (int i = 0; i < allAngles.Count; i++)
            {
                CiDyNode tmpNode = allAngles[i];
                CiDyEdge tmp = new CiDyEdge(srcNode, tmpNode);
                // This reads counterWise.name, so a counterWise must have been found above.
                if (IsCycleEdge(tmp, curCycleEdges) && tmpNode.name != counterWise.name)
                {
                    clockWise = tmpNode;
                    break;
                }
            }
            if (clockWise != null && counterWise != null)
            {
                return true;
            }
            return false;
        }

        // Before we go up in edges we need to find our Clock and counter currently
        public CiDyNode GetClockWiseMost(CiDyNode srcNode, CiDyNode fwdNode)
        {
            CiDyNode clockWiseMostNode = null;
            float clockWiseMostAngle = Mathf.Infinity;
            int clockWiseMostIdx = -1;
            Vector3 fwdDir = (fwdNode.position - srcNode.position);
            Vector3 perp = Vector3.Cross(Vector3.up, fwdDir);
            for (int i = 0; i < srcNode.adjacentNodes.Count; i++)
            {
                CiDyNode tmpNode = srcNode.adjacentNodes[i];
                if (tmpNode.name == fwdNode.name)
                {
                    continue;
                }
                Vector3 dir = (tmpNode.position - srcNode.position).normalized;
                float tmpAngle = Vector3.Angle(dir, fwdDir);
                float signAngle = Mathf.Sign(Vector3.Dot(dir, perp));
                float tmpAngleDir = tmpAngle;
                if (signAngle < 0)
                {
                    tmpAngleDir = 360 - tmpAngleDir;
                }
                // Keeps the smallest angle among neighbours whose edge lies on a current cycle.
                if (clockWiseMostAngle > tmpAngleDir)
                {
                    CiDyEdge tmpEdge = new CiDyEdge(srcNode, tmpNode);
                    if (IsCycleEdge(tmpEdge, curCycleEdges))
                    {
                        clockWiseMostIdx = i;
                        clockWiseMostAngle = tmpAngleDir;
                    }
                }
            }
            // If we found a path pop up and continue looking ahead
            if (clockWiseMostIdx != -1)
            {
                clockWiseMostNode = srcNode.adjacentNodes[clockWiseMostIdx];
                return clockWiseMostNode;
            }

            return null;
        }

        private CiDyNode GetCounterClockWiseMost(CiDyNode srcNode, CiDyNode fwdNode)
        {
            CiDyNode counterClockWiseNode = null;
            float counterClockWiseAngle = 0f;
            int counterClockWiseIdx = -1;
            Vector3 fwdDir = (fwdNode.position - srcNode.position);

            Vector3 perp = Vector3.Cross(Vector3.up, fwdDir);
            if (srcNode.adjacentNodes.Count != 1)
            {
                for (int i = 0; i < srcNode.adjacentNodes.Count; i++)
                {
                    CiDyNode tmpNode = srcNode.adjacentNodes[i];
                    if (tmpNode.name != fwdNode.name)
                    {
                        Vector3 dir = (tmpNode.position - srcNode.position);
                        float tmpAngle = Vector3.Angle(dir, fwdDir);
                        float signAngle = Mathf.Sign(Vector3.Dot(dir, perp));
                        float tmpAngleDir = tmpAngle;
                        if (signAngle < 0)
                        {
                            tmpAngleDir = 360 - tmpAngleDir;
                        }
                        Debug.Log("CounterClockWise " + tmpNode.name + " Angle = " + tmpAngleDir);
                        // Keeps the largest angle among neighbours whose edge lies on a current
                        // cycle. Angles of 0 are never taken, since the start value is 0.
                        if (counterClockWiseAngle < tmpAngleDir)
                        {
                            CiDyEdge tmpEdge = new CiDyEdge(srcNode, tmpNode);
                            if (IsCycleEdge(tmpEdge, curCycleEdges))
                            {
                                counterClockWiseIdx = i;
                                counterClockWiseAngle = tmpAngleDir;
                            }
                        }
                    }
                }
                if (counterClockWiseIdx != -1)
                {
                    counterClockWiseNode = srcNode.adjacentNodes[counterClockWiseIdx];
                    return counterClockWiseNode;
                }
            }

            Debug.Log("No Counter ClockWise Found for " + srcNode.name);
            return null;
        }

        // RUNTIME FUNCTIONS *****
        ///<summary>
        ///Returns the nodes nececssary to make up a cell based on the given Int value
        ///</summary>
        ///<param name="CellInt">The index of the cell to return</param>
        ///<param name="filaments">List of Filaments </param>
        ///<remarks>
        ///ReturnCell must be called after InitilizeGraph in runtime
        ///</remarks>
        public List<CiDyNode> ReturnCell(int CellInt, ref List<List<CiDyNode>> filaments)
        {
            return runtimeCycles[CellInt];
        }

        ///<summary>
        ///Adds an edge to the graph edge list
        ///If there is already an edge in the graph with the same name, the request is ignored
        ///</summary>
        ///<param name="newEdge">The new CiDyEdge to add</param>
        ///<remarks>
        ///AddEdge must be called when a new road is built
        ///Used to connect nodes to roadss
        ///</remarks>
        public void AddEdge(CiDyEdge newEdge)
        {
            // Search the list for a match
            CiDyEdge matchEdge = graphEdges.Find(x => x.name == newEdge.name);
            // Nodes are linked only for a new edge name. A repeated edge leaves the graph
            // unchanged.
            if (matchEdge == null)
            {
                // This is a new connection else just ignore the request
                newEdge.ConnectNodes();
                graphEdges.Add(newEdge);
            }
        }

        ///<summary>
        ///Removes the specific edge from the graph that matches the givenEdge
        ///</summary>
        ///<param name="oldEdge"> The edge we want to remove from the graph</param>
        ///<remarks>
        ///DestroyRoad calls this as well
        ///Do not call this directly
        ///</remarks>
        public void RemoveEdge(CiDyEdge oldEdge)
        {
            for (int i = 0; i < graphEdges.Count; i++)
            {
                if (graphEdges[i].name == oldEdge.name)
                {
                    graphEdges.RemoveAt(i);
                    break;
                }
            }
        }

        ///<summary>
        ///Saves the newRoad into the graph's road holder
        ///</summary>
        ///<param name="newRoad">The new Road Gameobject to save</param>
        ///<remarks>
        ///AddRoad must be called when a new road is built
        ///Only used when saving new roads path. Does not connect the nodes of this road
        ///For that use AddEdge</remarks>
        public void AddRoad(GameObject newRoad)
        {
            roads.Add(newRoad);
            newRoad.transform.parent = boundaryHolder.transform;
        }

        ///<summary>
        ///First Removes the road given, then remove the edges connected to this road
        ///</summary>
        ///<param name="oldRoad">Stores the name of the roadObject to remove</param>
        ///<remarks>
        ///This function calls removeRoad and RemoveEdge
        ///</remarks>
        public void DestroyRoad(string oldRoad)
        {

            RemoveRoad(oldRoad);
            // The road object and its edge share a name, so the edge removed here is the one that
            // belongs to the road.
            for (int i = 0; i < graphEdges.Count; i++)
            {
                CiDyEdge tmpEdge = graphEdges[i];
                if (tmpEdge.name == oldRoad)
                {
                    tmpEdge.SeperateEdge();
                    graphEdges.RemoveAt(i);
                    break;
                }
            }
        }

        ///<summary>
        ///Removes the road given by the string
        ///</summary>
        ///<param name="oldRoad">The name of the road as a string to remove</param>
        ///<remarks>
        ///This function does not remove the edge connecting the two nodes
        ///Be sure to remove the edge as well
        ///</remarks>
        public void RemoveRoad(string oldRoad)
        {

            for (int i = 0; i < roads.Count; i++)
            {
                if (roads[i].name == oldRoad)
                {
                    DestroyImmediate(roads[i]);
                    roads.RemoveAt(i);
                    break;
                }
            }
        }

        ///<summary>
        ///Checks for the precise x y z of two given vector3's
        ///</summary>
        ///<param name="v1">The first vector3 to match up</param>
        ///<param name="v2">The second vector3 to compare with v1</param>
        ///<remarks>
        ///</remarks>
        public bool SameVector3s(Vector3 v1, Vector3 v2)
        {
            if (Mathf.Approximately(v1.x, v2.x))
            {
                if (Mathf.Approximately(v1.y, v2.y))
                {
                    if (Mathf.Approximately(v1.z, v2.z))
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        ///<summary>
        ///This function tests to see if a road node will fit correctly in the current positon
        ///</summary>
        ///<param name="hitPoint">The Vector.position to test</param>
        ///<remarks>
        ///This function is called in CiDyDesigner. Must be called before placing any new node or road
        ///</remarks>
        public bool NodePlacement(Vector3 hitPoint)
        {
            for (int i = 0; i < masterGraph.Count; i++)
            {
                CiDyNode tmp = masterGraph[i];
                float dist = Vector3.Distance(tmp.position, hitPoint);
                // Spacing is inclusive. A node exactly nodeSpacing away, 50 by default, is
                // rejected.
                if (dist <= nodeSpacing)
                {
                    Debug.LogWarning("Node " + tmp.name + " " + tmp.position + " Is too Close " + hitPoint);
                    return false;
                }
            }
            return true;
        }

        ///<summary>
        ///This function tests to see if a road node will fit correctly in the current positon
        ///</summary>
        ///<param name="hitPoint">The Vector.position to test</param>
        ///<remarks>
        ///This function is called in CiDyDesigner. Must be called before placing any new node or road
        ///</remarks>
        public bool NodePlacement(ref CiDyNode moveNode, Vector3 hitPoint)
        {
            // First check angle test
            if (moveNode.adjacentNodes.Count >= 2)
            {
                if (NodeAngleTest(ref moveNode, hitPoint))
                {
                    Debug.LogWarning("Node move Exceeds Intersection Angle limit");
                    return false;
                }
            }

            for (int i = 0; i < masterGraph.Count; i++)
            {
                CiDyNode tmp = masterGraph[i];
                if (tmp.name == moveNode.name)
                {
                    continue;
                }
                float dist = Vector3.Distance(tmp.position, hitPoint);
                if (dist <= nodeSpacing)
                {
                    Debug.LogWarning("Node Is too Close to " + tmp.name + " Dist: " + dist);
                    return false;
                }
            }
            return true;
        }

        ///<summary>
        ///Tests the new node position to see if road can fit into the current graph
        ///intersection angle limit
        ///</summary>
        ///<remarks>
        ///This function is called in CiDyDesigner. Must be called before placing any new node or road
        ///If it fails do not place a new node or road down and print a warning to the game
        ///</remarks>
        public bool NodeAngleTest(ref CiDyNode testNode, CiDyNode newNode)
        {
            // For the cleanest check possible we need to check newNode against each child adjNode of testNode
            for (int i = 0; i < testNode.adjacentNodes.Count; i++)
            {
                CiDyNode tmp = testNode.adjacentNodes[i];
                Vector3 curDir = (tmp.position - testNode.position).normalized;
                Vector3 newDir = (newNode.position - testNode.position).normalized;
                float dotDir = Vector3.Angle(curDir, newDir);
                if (dotDir < intersectionAngleLimit)
                {
                    return true;
                }
            }
            // Also if the newNode has a possible connection then double check the other way as well
            if (newNode.adjacentNodes.Count >= 1)
            {
                for (int i = 0; i < newNode.adjacentNodes.Count; i++)
                {
                    CiDyNode tmp = newNode.adjacentNodes[i];
                    Vector3 curDir = (tmp.position - newNode.position).normalized;
                    Vector3 newDir = (testNode.position - newNode.position).normalized;
                    float dotDir = Vector3.Angle(curDir, newDir);
                    if (dotDir < intersectionAngleLimit)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        ///<summary>
        ///Tests the new node position to see if road can fit into the current graph
        ///intersection angle limit
        ///</summary>
        ///<param name="newPos">The Vector.position to test</param>
        ///<remarks>
        ///This function is called in CiDyDesigner. Must be called before placing any new node or road
        ///If it fails do not place a new node or road down and print a warning to the game
        ///</remarks>
        public bool NodeAngleTest(ref CiDyNode testNode, Vector3 newPos)
        {
            // nLength is the index of the last neighbour. Each neighbour is compared with the next
            // one, wrapping back to the first, as seen from the new position.
            int nLength = testNode.adjacentNodes.Count - 1;
            if (nLength > 0)
            {
                for (int i = 0; i < testNode.adjacentNodes.Count; i++)
                {
                    CiDyNode tmp = testNode.adjacentNodes[i];
                    if (tmp.adjacentNodes.Count > 1)
                    {
                        if (AngleTest(tmp, testNode, newPos))
                        {
                            return true;
                        }
                    }
                    CiDyNode tmp2;
                    if (i == nLength)
                    {
                        tmp2 = testNode.adjacentNodes[0];
                    }
                    else
                    {
                        tmp2 = testNode.adjacentNodes[i + 1];
                    }
                    Vector3 curDir = (tmp.position - newPos).normalized;
                    Vector3 newDir = (tmp2.position - newPos).normalized;
                    float dotDir = Vector3.Angle(curDir, newDir);
                    if (dotDir < intersectionAngleLimit)
                    {
                        return true;
                    }
                }
            }
            // A node with one neighbour only checks the angles at that neighbour against the rest
            // of its roads.
            if (nLength == 0)
            {
                if (testNode.adjacentNodes[0].adjacentNodes.Count > 1)
                {
                    if (AngleTest(testNode.adjacentNodes[0], testNode, newPos))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks at testNode whether the road to newPos would come closer than the limit to any of
        /// its other roads, leaving out the road back to oldNode.
        /// </summary>
        private bool AngleTest(CiDyNode testNode, CiDyNode oldNode, Vector3 newPos)
        {
            for (int j = 0; j < testNode.adjacentNodes.Count; j++)
            {
                CiDyNode tmp3 = testNode.adjacentNodes[j];
                if (tmp3.name != oldNode.name)
                {
                    Vector3 curDir = (tmp3.position - testNode.position).normalized;
                    Vector3 newDir = (newPos - testNode.position).normalized;
                    float dotDir = Vector3.Angle(curDir, newDir);
                    if (dotDir < intersectionAngleLimit)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        ///<summary>
        ///Checks if the given edge, newEdge will  intersect any other boundary edge
        ///</summary>
        ///<param name="newEdge">Stores two given boundaries to test for intersection</param>
        ///<remarks>
        ///This function is called in CiDyDesigner. Must be called before building a new road
        ///If it fails do not build a road and print a warning to the game
        ///</remarks>
        public bool EdgeIntersection(CiDyEdge newEdge)
        {
            Vector3 crsPoint = new Vector3(0f, 0f, 0f);
            // Check if there is already roads in place
            Vector3 n1 = newEdge.v1.position, n2 = newEdge.v2.position;
            for (int i = 0; i < graphEdges.Count; i++)
            {
                CiDyEdge curEdge = graphEdges[i];
                Vector3 c1 = curEdge.v1.position, c2 = curEdge.v2.position;
                // Edges that share an end point with the new edge always meet there, so they are
                // not counted as crossings.
                if (SameVector3s(c1, n1) || SameVector3s(c1, n2) || SameVector3s(c2, n1) || SameVector3s(c2, n2))
                {
                    continue;
                }
                if (CiDyUtils.LineIntersection(curEdge.v1.position, curEdge.v2.position, newEdge.v1.position, newEdge.v2.position, ref crsPoint))
                {
                    return true;
                }
            }

            return false;
        }

        public bool EdgeIntersection(CiDyEdge newEdge, List<CiDyEdge> tmpEdges)
        {
            Vector3 crsPoint = new Vector3(0f, 0f, 0f);
            // Check if there is already roads in place
            for (int i = 0; i < tmpEdges.Count; i++)
            {
                CiDyEdge curEdge = tmpEdges[i];
                if (SameVector3s(curEdge.v1.position, newEdge.v1.position)
                || SameVector3s(curEdge.v1.position, newEdge.v2.position) || SameVector3s(curEdge.v2.position, newEdge.v1.position)
                || SameVector3s(curEdge.v2.position, newEdge.v2.position))
                {
                    continue;
                }
                if (CiDyUtils.LineIntersection(curEdge.v1.position, curEdge.v2.position, newEdge.v1.position, newEdge.v2.position, ref crsPoint))
                {
                    return true;
                }
            }

            return false;
        }

        ///<summary>
        ///Checks if the given edge, newEdge will result in a dupicate edge
        ///</summary>
        ///<param name="testEdge">Stores two given boundaries to test for duplicates</param>
        ///<remarks>
        ///This function is called in CiDyDesigner. Must be called before building a new road
        ///If it fails do not build a road and print a warning to the game
        ///</remarks>
        public bool DuplicateEdge(CiDyEdge testEdge)
        {
            for (int i = 0; i < graphEdges.Count; i++)
            {
                CiDyEdge curEdge = graphEdges[i];
                if (curEdge.name == testEdge.name)
                {
                    return true;
                }
            }

            return false;
        }

        public void ChangeNodeScale(float newScale)
        {
            for (int i = 0; i < masterGraph.Count; i++)
            {
                if (masterGraph[i] != null)
                {
                    masterGraph[i].UpdateGraphicScale(newScale);
                }
            }
        }

        public void DisableNodeGraphics()
        {
            for (int i = 0; i < masterGraph.Count; i++)
            {
                masterGraph[i].DisableGraphic();
            }
        }

        public void EnableNodeGraphics()
        {
            for (int i = 0; i < masterGraph.Count; i++)
            {
                masterGraph[i].EnableGraphic();
            }
        }

        public void DisableCellGraphics()
        {
            for (int i = 0; i < cells.Count; i++)
            {
                cells[i].DisableGraphic();
            }
        }

        public void EnableCellGraphics()
        {
            for (int i = 0; i < cells.Count; i++)
            {
                cells[i].EnableGraphic();
            }
        }

        ///<summary>
        ///Creates a new CiDyNode based on the given information. This is a new node for the MasterGraph
        ///Places the position of the node as well
        ///</summary>
        ///<param name="position">The position to place the new node</param>
        ///<param name="scale">The scale of the node graphic</param>
        ///<returns> A newly created node</returns>
        ///<remarks>
        ///</remarks>
        public CiDyNode NewMasterNode(Vector3 position, float scale)
        {
            // The node GameObject is named "V" plus nodeCount, and the node takes the same name.
            // Names identify nodes and edges throughout the graph, so nodeCount is incremented
            // only after the name is taken.
            GameObject worldRepresentation = Instantiate(nodePrefab, position, Quaternion.identity);
            worldRepresentation.name = "V" + nodeCount;

            CiDyNode newMNode = ScriptableObject.CreateInstance<CiDyNode>();
            newMNode.Init(worldRepresentation.name, position, this, nodeCount, worldRepresentation);
            masterGraph.Add(newMNode);
            newMNode.nodeObject.transform.parent = nodeHolder.transform;
            newMNode.UpdateGraphicScale(scale);

            newMNode.graphicTransform.gameObject.tag = nodeTag;
            newMNode.graphicTransform.gameObject.layer = LayerMask.NameToLayer(nodeTag);
            nodeCount++;

            return newMNode;
        }

        ///<summary>
        ///Creates a new CiDyNode based on the given information
        ///Places the position of the node as well
        ///</summary>
        ///<param name="newName">The name to attach to the new node</param>
        ///<param name="position">The position to place the new node</param>
        ///<param name="worldRep">The graphical game object representation</param>
        ///<returns> A newly created node</returns>
        ///<remarks>
        ///</remarks>
        public CiDyNode NewNode(string newName, Vector3 position, int nodeCount2, GameObject worldRep)
        {
            Debug.Log("New Node " + newName + " pos: " + position + " nodeCount: " + nodeCount2 + " WorldRep: " + worldRep.name);
            CiDyNode newNode = ScriptableObject.CreateInstance<CiDyNode>();
            newNode.Init(newName, position, this, nodeCount2, worldRep);
            return newNode;
        }

        public CiDyNode NewNode(string newName, Vector3 position, int newCount)
        {
            CiDyNode tmpNode = ScriptableObject.CreateInstance<CiDyNode>();
            tmpNode.Init(newName, position, this, newCount);
            return tmpNode;
        }

        ///<summary>
        ///Main function used in connecting two nodes
        ///Ensures that the given nodeA -> nodeB will can be connected
        ///Automatically handles passing queries to check intersection / angle / duplicate / spacing
        ///Finishing spitting out the point list needed for the road
        ///</summary>
        ///<param name="nodeA">The first node to attach to</param>
        ///<param name="nodeB">The second node to attach to</param>
        ///<param name="roadWidth">The width for the road</param>
        ///<param name="roadSegmentLength">The length of individual line segments that make up road</param>
        public bool ConnectNodes(CiDyNode nodeA, CiDyNode nodeB, float roadWidth, int roadSegmentLength, int flattenAmount)
        {
            // First create a tmp edge
            CiDyEdge tmpEdge = new CiDyEdge(nodeA, nodeB);

            // Check for Duplicates
            if (DuplicateEdge(tmpEdge))
            {
                Debug.Log("Duplicate Edge!");
                return false;
            }

            // Alright then we need to check the distance strictly here
            float nodeDist = Vector3.Distance(nodeA.position, nodeB.position);
            // Nodes closer than two road widths are rejected. With roadWidth 10 the nodes must be
            // more than 20 apart.
            if (nodeDist <= roadWidth * 2f)
            {
                Debug.Log("Nodes are closer than roadWidth will Allow.");
                return false;
            }
            // Check the angle placement at either node that already has roads
            if (nodeA.adjacentNodes.Count >= 1 || nodeB.adjacentNodes.Count >= 1)
            {
                // Checked before EdgeIntersection and before AddEdge, so a rejected road leaves
                // the graph unchanged.
                if (NodeAngleTest(ref nodeA, nodeB))
                {
                    Debug.Log("Angle Test Failed");
                    return false;
                }
            }
            // Check for intersections
            if (EdgeIntersection(tmpEdge))
            {
                return false;
            }

            // Save the new Edge into the boundary holder
            AddEdge(tmpEdge);

            // Plot the Points based on the knots we have
            List<Vector3> roadPath = new List<Vector3>();
            // We need to convert from global points into smaller workable points
            Vector3 middle = (nodeA.position + nodeB.position) / 2f;
            // Four knots: the two nodes plus the points a quarter and three quarters of the way
            // along.
            roadPath.Add(nodeA.position);
            roadPath.Add((nodeA.position + middle) / 2f);
            roadPath.Add((middle + nodeB.position) / 2f);
            roadPath.Add(nodeB.position);

            GameObject newObject = new GameObject(tmpEdge.name);
            newObject.transform.parent = boundaryHolder.transform;
            newObject.tag = roadTag;
            newObject.layer = LayerMask.NameToLayer(roadTag);
            CiDyRoad ciRoad = newObject.AddComponent<CiDyRoad>();
            ciRoad.InitilizeRoad(roadPath, roadWidth, roadSegmentLength, flattenAmount, nodeA, nodeB, newObject, this);
            AddRoad(newObject);

            return true;
        }

        ///<summary>
        ///Main function used in connecting node to knots
        ///Creates a new master node at the last knot and builds the road to it
        ///</summary>
        ///<param name="nodeA">The first node to attach to</param>
        ///<param name="knots">The points that make up the road</param>
        ///<param name="roadWidth">The width for the road</param>
        ///<param name="roadSegmentLength">The length of individual line segments that make up road</param>
        ///
        public void CreateRoadFromKnots(CiDyNode nodeA, List<Vector3> knots, float roadWidth, float nodeScale, int roadSegmentLength, int flattenAmount)
        {
            Debug.Log("Creating Knots");
            // Only this overload and the one without nodes create master nodes. nodeA and nodeB
            // are linked directly, without AddEdge, so no entry is added to graphEdges.
            CiDyNode nodeB = NewMasterNode(knots[knots.Count - 1], nodeScale);
            nodeA.AddNode(nodeB);
            nodeB.AddNode(nodeA);
            CiDyEdge tmpEdge = new CiDyEdge(nodeA, nodeB);
            GameObject newObject = new GameObject(tmpEdge.name);
            newObject.transform.parent = boundaryHolder.transform;
            newObject.tag = roadTag;
            newObject.layer = LayerMask.NameToLayer(roadTag);
            CiDyRoad ciRoad = newObject.AddComponent<CiDyRoad>();
            ciRoad.InitilizeRoad(knots, roadWidth, roadSegmentLength, flattenAmount, nodeA, nodeB, newObject, this);
            AddRoad(newObject);
        }

        public bool CreateRoadFromKnots(CiDyNode nodeA, CiDyNode nodeB, List<Vector3> knots, float roadWidth, float nodeScale, int roadSegmentLength, int flattenAmount)
        {
            Debug.Log("Creating Knots");
            CiDyEdge tmpEdge = new CiDyEdge(nodeA, nodeB);
            if (DuplicateEdge(tmpEdge))
            {
                Debug.Log("Duplicate Edge!");
                return false;
            }
            AddEdge(tmpEdge);
            GameObject newObject = new GameObject(tmpEdge.name);
            newObject.transform.parent = boundaryHolder.transform;
            newObject.tag = roadTag;
            newObject.layer = LayerMask.NameToLayer(roadTag);
            CiDyRoad ciRoad = newObject.AddComponent<CiDyRoad>();
            ciRoad.InitilizeRoad(knots, roadWidth, roadSegmentLength, flattenAmount, nodeA, nodeB, newObject, this);
            AddRoad(newObject);
            return true;
        }

        ///<summary>
        ///Builds The Road based on the knots defined
        ///</summary>
        ///<remarks>
        ///Creates master nodes at the first and last knots
        ///</remarks>
        public void CreateRoadFromKnots(List<Vector3> knots, float roadWidth, float nodeScale, int roadSegmentLength, int flattenAmount)
        {
            Debug.Log("Creating Knots");
            CiDyNode nodeA = NewMasterNode(knots[0], nodeScale);
            CiDyNode nodeB = NewMasterNode(knots[knots.Count - 1], nodeScale);
            nodeA.AddNode(nodeB);
            nodeB.AddNode(nodeA);
            CiDyEdge tmpEdge = new CiDyEdge(nodeA, nodeB);
            GameObject newObject = new GameObject(tmpEdge.name);
            newObject.transform.parent = boundaryHolder.transform;
            newObject.tag = roadTag;
            newObject.layer = LayerMask.NameToLayer(roadTag);
            CiDyRoad ciRoad = newObject.AddComponent<CiDyRoad>();
            ciRoad.InitilizeRoad(knots, roadWidth, roadSegmentLength, flattenAmount, nodeA, nodeB, newObject, this);
            AddRoad(newObject);
        }

        ///<summary>
        ///Projects the given path to where the physical terrain is
        ///Using a downward raycastt. the roadMask will help shield the raycast from hitting other blocks
        ///such as the node objects or road meshes
        ///</summary>
        ///<param name="path">The list of points to project onto the terrain</param>
        public void ContourPathToTerrain(ref List<Vector3> path)
        {
            for (int i = 0; i < path.Count; i++)
            {
                // Each ray starts 1000 units above the point. Points whose ray misses the terrain
                // keep their height.
                Vector3 srtPoint = path[i] + (Vector3.up * 1000);
                if (Physics.Raycast(srtPoint, Vector3.down, out hit, Mathf.Infinity, roadMask))
                {
                    path[i] = new Vector3(path[i].x, hit.point.y, path[i].z);
                }
            }
        }

        public IEnumerator BlendTerrain()
        {
            if(terrain != null)
            {
                // First check if we have the original terrain stored
                if(originalHeights.Length == 0)
                {
                    Debug.Log("Graph doesn't have any stored Heights. Storing Heights Before Blend");
                    GrabOriginalHeights();
                }
                blendProgress = 0f;
                // Resets the terrain to the stored heights before every blend, so that running the
                // blend again does not stack new flattening on top of the old.
                RestoreOriginalTerrainHeights();
                // We need to blend Cells First Then Roads Then Nodes
                int totalProblems = masterGraph.Count + roads.Count + cells.Count;
                int curProblems = totalProblems;
                // Then Cells
                if (cells.Count > 0)
                {
                    for (int i = 0; i < cells.Count; i++)
                    {
                        for (int g = 0; g < cells[i].cidyLots.Count; g++)
                        {
                            if (!cells[i].cidyLots[g].empty)
                            {
                                List<Vector3> lotPath = cells[i].cidyLots[g].lotPrint;
                                BlendPoly(lotPath, radius, zBuffer, edgeOffset, smoothBorder);
                            }
                        }
                        GameObject[] sideWalks = cells[i].sideWalkHolders;
                        for (int j = 0; j < sideWalks.Length; j++)
                        {
                            Mesh blendSideMesh = sideWalks[j].GetComponent<MeshFilter>().sharedMesh;
                            if (blendSideMesh != null)
                            {
                                BlendSideWalk(cells[i].transform.position, blendSideMesh, cells[i].sideWalkWidth, radius, zBuffer, edgeOffset, smoothBorder);
                            }
                            blendSideMesh = sideWalks[j].transform.Find("CornerWalk" + j).GetComponent<MeshFilter>().sharedMesh;
                            if(blendSideMesh != null)
                            {
                                BlendMesh(blendSideMesh, cells[i].transform.position, radius, zBuffer, edgeOffset, smoothBorder, true);
                            }
                        }
                        curProblems--;
                        // InverseLerp from total down to 0 gives the fraction done. With 10
                        // problems and 7 left it gives 0.3, which the designer shows as 30.
                        blendProgress = Mathf.InverseLerp(totalProblems, 0f, curProblems);
                        designer.blendProgress = Mathf.Round(blendProgress * 100f);
                        // Yields once per item, so the editor can redraw the progress between
                        // blends.
                        yield return new WaitForSeconds(0f);
                    }
                }
                // Then Roads
                for (int i = 0; i < roads.Count; i++)
                {
                    Mesh roadMesh = roads[i].GetComponent<MeshFilter>().sharedMesh;
                    BlendRoad(roadMesh, roads[i].GetComponent<CiDyRoad>().width, radius, zBuffer, edgeOffset, smoothBorder);
                    curProblems--;
                    blendProgress = Mathf.InverseLerp(totalProblems, 0f, curProblems);
                    designer.blendProgress = Mathf.Round(blendProgress * 100f);
                    yield return new WaitForSeconds(0f);
                }
                // FInally Nodes
                if (masterGraph.Count > 1)
                {
                    for (int i = 0; i < masterGraph.Count; i++)
                    {
                        Mesh nodeMesh = masterGraph[i].mFilter.sharedMesh;
                        if (nodeMesh.vertices.Length > 0)
                        {
                            BlendMesh(nodeMesh, masterGraph[i].position, radius, zBuffer, edgeOffset, smoothBorder, true);
                        }
                        curProblems--;
                        blendProgress = Mathf.InverseLerp(totalProblems, 0f, curProblems);
                        designer.blendProgress = Mathf.Round(blendProgress * 100f);
                        yield return new WaitForSeconds(0f);
                    }
                }
                // Flush pushes the changed heights to the rendered terrain after all the
                // SetHeights calls.
                terrain.Flush();
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////
        //								Public Functions for external invocation 				       //
        ////////////////////////////////////////////////////////////////////////////////////////////////
        public int BlendCells()
        {
            // First Blend all the cells
            if (cells.Count > 0)
            {
                for (int i = 0; i < cells.Count; i++)
                {
                    for (int g = 0; g < cells[i].cidyLots.Count; g++)
                    {
                        if (!cells[i].cidyLots[g].empty)
                        {
                            List<Vector3> lotPath = cells[i].cidyLots[g].lotPrint;
                            BlendPoly(lotPath, radius, zBuffer, edgeOffset, smoothBorder);
                        }
                    }
                    GameObject[] sideWalks = cells[i].sideWalkHolders;
                    for (int j = 0; j < sideWalks.Length; j++)
                    {
                        Mesh blendSideMesh = sideWalks[j].GetComponent<MeshFilter>().sharedMesh;
                        if (blendSideMesh != null)
                        {
                            // Check the center pos as well
                            BlendSideWalk(cells[i].transform.position, blendSideMesh, cells[i].sideWalkWidth, radius, zBuffer, edgeOffset, smoothBorder);
                        }
                        // Corner walks use the regular mesh blending function
                        blendSideMesh = sideWalks[j].transform.Find("CornerWalk" + j).GetComponent<MeshFilter>().sharedMesh;
                        if(blendSideMesh != null)
                        {
                            BlendMesh(blendSideMesh, cells[i].transform.position, radius, zBuffer, edgeOffset, smoothBorder, true);
                        }
                    }
                    curProblems--;
                }
            }

            return curProblems;
        }

        public int BlendRoads()
        {
            // Then Blend all the roads
            for (int i = 0; i < roads.Count; i++)
            {
                Mesh roadMesh = roads[i].GetComponent<MeshFilter>().sharedMesh;
                BlendRoad(roadMesh, roads[i].GetComponent<CiDyRoad>().width, radius, zBuffer, edgeOffset, smoothBorder);
                curProblems--;
            }

            return curProblems;
        }
        public int BlendNodes()
        {
            // Finally Blend all the nodes that have connections
            if (masterGraph.Count > 1)
            {
                for (int i = 0; i < masterGraph.Count; i++)
                {
                    Mesh nodeMesh = masterGraph[i].mFilter.sharedMesh;
                    // A node mesh with no vertices is skipped, but it still counts toward
                    // progress.
                    if (nodeMesh.vertices.Length > 0)
                    {
                        BlendMesh(nodeMesh, masterGraph[i].position, radius, zBuffer, edgeOffset, smoothBorder, true);
                    }
                    curProblems--;
                }
            }

            return curProblems;
        }

        ///<summary>
        ///Calculates the blend time
        ///Since BlendTerrain is a Coroutine need to accurately track the profress time
        ///So Calculation will check all the number of objects to mod
        ///</summary> 
        public int CalculateBlendTime()
        {
            // Also resets curProblems, which BlendCells, BlendRoads and BlendNodes count down.
            totalProblems = 0;
            if (terrain != null)
            {
                // We need to blend Cells First Then Roads Then Nodes
                totalProblems = masterGraph.Count + roads.Count + cells.Count;
                curProblems = totalProblems;
            }
            return totalProblems;
        }
        #region Terrain Blending
        public void FlushTerrain()
        {
            terrain.Flush();
        }
        public void GrabOriginalHeights()
        {
            if(terrain == null)
            {
                terrain = Terrain.activeTerrain;
            }
            hmWidth = terrain.terrainData.heightmapWidth;
            hmHeight = terrain.terrainData.heightmapHeight;
            Debug.Log("HeightMapWidth " + hmWidth + " HeightMapHeight " + hmHeight + " TerrainDataSize XYZ: " + terrain.terrainData.size + " TerrainWorldPos " + terrain.transform.position);
            // Get the attached terrain component
            float[,] curHeights = terrain.terrainData.GetHeights(0, 0, hmWidth, hmHeight);
            originalHeights = new float[hmWidth * hmHeight];
            for (int i = 0; i < hmWidth; i++)
            {
                for (int j = 0; j < hmHeight; j++)
                {
                    // Packs the heightmap into one flat array so it can be serialized. Cell [i, j]
                    // lands at j * hmWidth + i, so with hmWidth 513, i = 2 and j = 1 it goes to
                    // index 515. RestoreOriginalTerrainHeights must unpack with the same formula.
                    originalHeights[j * hmWidth + i] = curHeights[i,j];
                }
            }
        }

        public void RestoreOriginalTerrainHeights()
        {
            float[,] curHeights = new float[hmWidth, hmHeight];
            for (int i = 0; i < hmWidth; i++)
            {
                for (int j = 0; j < hmHeight; j++)
                {
                    // Mirror of the packing in GrabOriginalHeights. hmWidth and hmHeight must
                    // still match the length of originalHeights, otherwise the index runs past the
                    // array.
                    curHeights[i, j] = originalHeights[j * hmWidth + i];
                }
            }
            // Set all the heights in one block
            terrain.terrainData.SetHeights(0, 0, curHeights);
        }


        // Flattens the terrain under the mesh footprint and blends the surrounding heights
        private void BlendMesh(Mesh blendMesh, Vector3 center, int radius, float zBuffer, float edgeOffset, float smoothBorder,
        bool useCentroid)
        {
            // FIRST GET THE VERTICES OF THE MESH
            List<Vector3> tmpVertices = blendMesh.vertices.ToList();
            for (int i = 0; i < tmpVertices.Count; i++)
            {
                tmpVertices[i] = tmpVertices[i] + center;
            }
            if (useCentroid)
            {
                // FIND CENTROID
                center = CiDyUtils.FindCentroid(tmpVertices);
                center.y = tmpVertices[0].y;
            }
            // radius counts heightmap samples on each side of the center, so the sampled window is
            // twice as wide. With radius 11 the window is 22 x 22 samples and extent is 11.
            radius *= 2;

            // Get the attached terrain component
            int hmWidth = terrain.terrainData.heightmapWidth;
            int hmHeight = terrain.terrainData.heightmapHeight;


            Vector3 terrainPos = terrain.GetPosition();
            Vector3 terrainSize = terrain.terrainData.size;
            int hmResolution = terrain.terrainData.heightmapResolution;
            Vector3 hmScale = terrain.terrainData.heightmapScale;
            // We need to see if each point is inside the polygon
            // We got to do it per converted index

            // Get the center point normalized coords
            Vector3 centerIndex = GetNormalizedPositionRelativeToTerrain(center, terrain);
            // multiply the normalized positions against the heightmap resolution to 
            // get the actual indexes to use
            // These are the indices, or reference points, to who to blend with
            int idX = (int)(centerIndex.x * hmWidth);
            int idY = (int)(centerIndex.z * hmHeight);

            int extent = radius / 2;

            // Unity returns heights indexed [row along z, column along x]. That is why the writes
            // below use curHeights[j, i], with j following z and i following x.
            float[,] curHeights = terrain.terrainData.GetHeights(idX - extent, idY - extent, radius, radius);

            CiDyVector3[,] gridPoints = new CiDyVector3[radius, radius];

            for (int j = 0; j < radius; j++)
            {
                for (int i = 0; i < radius; i++)
                {
                    // World x of sample column i. The hmScale term steps one heightmap cell per
                    // index from the terrain origin.
                    float coordX = (hmWidth / terrainSize.x / hmResolution) + terrainPos.x + (hmScale.x * (idX - extent + i));
                    float coordZ = (hmHeight / terrainSize.z / hmResolution) + terrainPos.z + (hmScale.z * (idY - extent + j));
                    Vector3 checkPoint = new Vector3(coordX, 0, coordZ);
                    if (CiDyUtils.PointInsidePolygon(tmpVertices, checkPoint))
                    {
                        // Heights inside the footprint are set to the footprint height, lowered by
                        // zBuffer so the terrain sits just under the mesh surface.
                        float heightGoal = center.y - zBuffer;
                        // Terrain heights are stored as a 0..1 fraction of terrain height.
                        // InverseLerp also clamps any goal below 0 or above the size to the range
                        // ends.
                        curHeights[j, i] = Mathf.InverseLerp(0f, terrainSize.y, heightGoal);
                        // Set the corresponding point to inside
                        CiDyVector3 ciPoint = new CiDyVector3(checkPoint);
                        ciPoint.insidePoly = true;
                        gridPoints[j, i] = ciPoint;
                    }
                    else
                    {
                        // Mark as outside the poly
                        CiDyVector3 ciPoint = new CiDyVector3(checkPoint);
                        gridPoints[j, i] = ciPoint;
                    }
                }
            }
            // NOW we are going to do find each vertex on each side and use interpolation again to blend the heights
            for (int j = 0; j < radius; j++)
            {
                for (int i = 0; i < radius; i++)
                {
                    CiDyVector3 tmpPoint = gridPoints[j, i];
                    if (!tmpPoint.insidePoly)
                    {
                        // Store the smallest distance of the intersections
                        float minDist = Mathf.Infinity;
                        Vector3 curIntersectPoint = Vector3.zero;
                        // Grabb all the surrounding combos of grid points
                        // Upper middle
                        if (j < radius - 1)
                        {
                            if (gridPoints[j + 1, i].insidePoly)
                            {
                                Vector3 p1 = tmpPoint.pos;
                                Vector3 p2 = gridPoints[j + 1, i].pos;
                                if (CiDyUtils.IntersectsList(p1, p2, tmpVertices, ref curIntersectPoint))
                                {
                                    float dist = Vector3.Distance(curIntersectPoint, p1);
                                    if (dist < minDist)
                                    {
                                        minDist = dist;
                                    }
                                }
                            }
                            if (i > 0)
                            {
                                // Upper left
                                if (gridPoints[j + 1, i - 1].insidePoly)
                                {
                                    Vector3 p1 = tmpPoint.pos;
                                    Vector3 p2 = gridPoints[j + 1, i - 1].pos;
                                    if (CiDyUtils.IntersectsList(p1, p2, tmpVertices, ref curIntersectPoint))
                                    {
                                        float dist = Vector3.Distance(curIntersectPoint, p1);
                                        if (dist < minDist)
                                        {
                                            minDist = dist;
                                        }
                                    }
                                }
                                if (gridPoints[j, i - 1].insidePoly)
                                {
                                    Vector3 p1 = tmpPoint.pos;
                                    Vector3 p2 = gridPoints[j, i - 1].pos;
                                    if (CiDyUtils.IntersectsList(p1, p2, tmpVertices, ref curIntersectPoint))
                                    {
                                        float dist = Vector3.Distance(curIntersectPoint, p1);
                                        if (dist < minDist)
                                        {
                                            minDist = dist;
                                        }
                                    }
                                }
                            }
                            if (i < radius - 1)
                            {
                                // Upper right
                                if (gridPoints[j + 1, i + 1].insidePoly)
                                {
                                    Vector3 p1 = tmpPoint.pos;
                                    Vector3 p2 = gridPoints[j + 1, i + 1].pos;
                                    if (CiDyUtils.IntersectsList(p1, p2, tmpVertices, ref curIntersectPoint))
                                    {
                                        float dist = Vector3.Distance(curIntersectPoint, p1);
                                        if (dist < minDist)
                                        {
                                            minDist = dist;
                                        }
                                    }
                                }
                                if (gridPoints[j, i + 1].insidePoly)
                                {
                                    Vector3 p1 = tmpPoint.pos;
                                    Vector3 p2 = gridPoints[j, i + 1].pos;
                                    if (CiDyUtils.IntersectsList(p1, p2, tmpVertices, ref curIntersectPoint))
                                    {
                                        float dist = Vector3.Distance(curIntersectPoint, p1);
                                        if (dist < minDist)
                                        {
                                            minDist = dist;
                                        }
                                    }
                                }
                            }
                        }
                        if (j > 0)
                        {
                            if (gridPoints[j - 1, i].insidePoly)
                            {
                                Vector3 p1 = tmpPoint.pos;
                                Vector3 p2 = gridPoints[j - 1, i].pos;
                                if (CiDyUtils.IntersectsList(p1, p2, tmpVertices, ref curIntersectPoint))
                                {
                                    float dist = Vector3.Distance(curIntersectPoint, p1);
                                    if (dist < minDist)
                                    {
                                        minDist = dist;
                                    }
                                }
                            }
                            if (i > 0 && gridPoints[j - 1, i - 1].insidePoly)
                            {
                                Vector3 p1 = tmpPoint.pos;
                                Vector3 p2 = gridPoints[j - 1, i - 1].pos;
                                if (CiDyUtils.IntersectsList(p1, p2, tmpVertices, ref curIntersectPoint))
                                {
                                    float dist = Vector3.Distance(curIntersectPoint, p1);
                                    if (dist < minDist)
                                    {
                                        minDist = dist;
                                    }
                                }
                            }
                            if (i < radius - 1 && gridPoints[j - 1, i + 1].insidePoly)
                            {
                                Vector3 p1 = tmpPoint.pos;
                                Vector3 p2 = gridPoints[j - 1, i + 1].pos;
                                if (CiDyUtils.IntersectsList(p1, p2, tmpVertices, ref curIntersectPoint))
                                {
                                    float dist = Vector3.Distance(curIntersectPoint, p1);
                                    if (dist < minDist)
                                    {
                                        minDist = dist;
                                    }
                                }
                            }
                        }
                        // Once we find the smallest distance blend in the height
                        minDist -= edgeOffset;
                        // t is 1 at or inside the offset edge and falls to 0 at smoothBorder. With
                        // smoothBorder 6 and an offset distance of 2, t is about 0.67, so the
                        // sample moves two thirds of the way toward the flat height.
                        float t = Mathf.InverseLerp(smoothBorder, 0f, minDist);
                        float orgHeight = curHeights[j, i];
                        float heightGoal = center.y - zBuffer;
                        float blendHeight = Mathf.InverseLerp(0f, terrainSize.y, heightGoal);
                        curHeights[j, i] = t * blendHeight + (1 - t) * orgHeight;
                    }
                }
            }
            // Set the terrain
            terrain.terrainData.SetHeights(idX - extent, idY - extent, curHeights);
        }

        // This function is going to respond to an incoming polygon and make the terrain
        // flat under it
        private void BlendPoly(List<Vector3> poly, int radius, float zBuffer, float edgeOffset, float smoothBorder)
        {
            // FIND CENTROID
            Vector3 center = CiDyUtils.FindCentroid(poly, true);
            radius *= 2;

            // Get the attached terrain component
            int hmWidth = terrain.terrainData.heightmapWidth;
            int hmHeight = terrain.terrainData.heightmapHeight;


            Vector3 terrainPos = terrain.GetPosition();
            Vector3 terrainSize = terrain.terrainData.size;
            int hmResolution = terrain.terrainData.heightmapResolution;
            Vector3 hmScale = terrain.terrainData.heightmapScale;
            // We need to see if each point is inside the polygon
            // We got to do it per converted index

            // Get the center point normalized coords
            Vector3 centerIndex = GetNormalizedPositionRelativeToTerrain(center, terrain);
            // multiply the normalized positions against the heightmap resolution to 
            // get the actual indexes to use
            // These are the indices, or reference points, to who to blend with
            int idX = (int)(centerIndex.x * hmWidth);
            int idY = (int)(centerIndex.z * hmHeight);

            int extent = radius / 2;

            // Same window layout as BlendMesh. Rows follow z and columns follow x.
            float[,] curHeights = terrain.terrainData.GetHeights(idX - extent, idY - extent, radius, radius);

            CiDyVector3[,] gridPoints = new CiDyVector3[radius, radius];

            for (int j = 0; j < radius; j++)
            {
                for (int i = 0; i < radius; i++)
                {
                    float coordX = (hmWidth / terrainSize.x / hmResolution) + terrainPos.x + (hmScale.x * (idX - extent + i));
                    float coordZ = (hmHeight / terrainSize.z / hmResolution) + terrainPos.z + (hmScale.z * (idY - extent + j));
                    Vector3 checkPoint = new Vector3(coordX, 0, coordZ);
                    if (CiDyUtils.PointInsidePolygon(poly, checkPoint))
                    {
                        float heightGoal = center.y - zBuffer;
                        curHeights[j, i] = Mathf.InverseLerp(0f, terrainSize.y, heightGoal);
                        // Set the corresponding point to inside
                        CiDyVector3 ciPoint = new CiDyVector3(checkPoint);
                        ciPoint.insidePoly = true;
                        gridPoints[j, i] = ciPoint;
                    }
                    else
                    {
                        // Mark as outside the poly
                        CiDyVector3 ciPoint = new CiDyVector3(checkPoint);
                        gridPoints[j, i] = ciPoint;
                    }
                }
            }
            // NOW we are going to do find each vertex on each side and use interpolation again to blend the heights
            for (int j = 0; j < radius; j++)
            {
                for (int i = 0; i < radius; i++)
                {
                    CiDyVector3 tmpPoint = gridPoints[j, i];
                    if (!tmpPoint.insidePoly)
                    {
                        // Store the smallest distance of the intersections
                        float minDist = Mathf.Infinity;
                        Vector3 curIntersectPoint = Vector3.zero;
                        // Grabb all the surrounding combos of grid points
                        // Upper middle
                        if (j < radius - 1)
                        {
                            if (gridPoints[j + 1, i].insidePoly)
                            {
                                Vector3 p1 = tmpPoint.pos;
                                Vector3 p2 = gridPoints[j + 1, i].pos;
                                if (CiDyUtils.IntersectsList(p1, p2, poly, ref curIntersectPoint))
                                {
                                    float dist = Vector3.Distance(curIntersectPoint, p1);
                                    if (dist < minDist)
                                    {
                                        minDist = dist;
                                    }
                                }
                            }
                            if (i > 0)
                            {
                                // Upper left
                                if (gridPoints[j + 1, i - 1].insidePoly)
                                {
                                    Vector3 p1 = tmpPoint.pos;
                                    Vector3 p2 = gridPoints[j + 1, i - 1].pos;
                                    if (CiDyUtils.IntersectsList(p1, p2, poly, ref curIntersectPoint))
                                    {
                                        float dist = Vector3.Distance(curIntersectPoint, p1);
                                        if (dist < minDist)
                                        {
                                            minDist = dist;
                                        }
                                    }
                                }
                                if (gridPoints[j, i - 1].insidePoly)
                                {
                                    Vector3 p1 = tmpPoint.pos;
                                    Vector3 p2 = gridPoints[j, i - 1].pos;
                                    if (CiDyUtils.IntersectsList(p1, p2, poly, ref curIntersectPoint))
                                    {
                                        float dist = Vector3.Distance(curIntersectPoint, p1);
                                        if (dist < minDist)
                                        {
                                            minDist = dist;
                                        }
                                    }
                                }
                            }
                            if (i < radius - 1)
                            {
                                // Upper right
                                if (gridPoints[j + 1, i + 1].insidePoly)
                                {
                                    Vector3 p1 = tmpPoint.pos;
                                    Vector3 p2 = gridPoints[j + 1, i + 1].pos;
                                    if (CiDyUtils.IntersectsList(p1, p2, poly, ref curIntersectPoint))
                                    {
                                        float dist = Vector3.Distance(curIntersectPoint, p1);
                                        if (dist < minDist)
                                        {
                                            minDist = dist;
                                        }
                                    }
                                }
                                if (gridPoints[j, i + 1].insidePoly)
                                {
                                    Vector3 p1 = tmpPoint.pos;
                                    Vector3 p2 = gridPoints[j, i + 1].pos;
                                    if (CiDyUtils.IntersectsList(p1, p2, poly, ref curIntersectPoint))
                                    {
                                        float dist = Vector3.Distance(curIntersectPoint, p1);
                                        if (dist < minDist)
                                        {
                                            minDist = dist;
                                        }
                                    }
                                }
                            }
                        }
                        if (j > 0)
                        {
                            if (gridPoints[j - 1, i].insidePoly)
                            {
                                Vector3 p1 = tmpPoint.pos;
                                Vector3 p2 = gridPoints[j - 1, i].pos;
                                if (CiDyUtils.IntersectsList(p1, p2, poly, ref curIntersectPoint))
                                {
                                    float dist = Vector3.Distance(curIntersectPoint, p1);
                                    if (dist < minDist)
                                    {
                                        minDist = dist;
                                    }
                                }
                            }
                            if (i > 0 && gridPoints[j - 1, i - 1].insidePoly)
                            {
                                Vector3 p1 = tmpPoint.pos;
                                Vector3 p2 = gridPoints[j - 1, i - 1].pos;
                                if (CiDyUtils.IntersectsList(p1, p2, poly, ref curIntersectPoint))
                                {
                                    float dist = Vector3.Distance(curIntersectPoint, p1);
                                    if (dist < minDist)
                                    {
                                        minDist = dist;
                                    }
                                }
                            }
                            if (i < radius - 1 && gridPoints[j - 1, i + 1].insidePoly)
                            {
                                Vector3 p1 = tmpPoint.pos;
                                Vector3 p2 = gridPoints[j - 1, i + 1].pos;
                                if (CiDyUtils.IntersectsList(p1, p2, poly, ref curIntersectPoint))
                                {
                                    float dist = Vector3.Distance(curIntersectPoint, p1);
                                    if (dist < minDist)
                                    {
                                        minDist = dist;
                                    }
                                }
                            }
                        }


                        // Once we find the smallest distance blend in the height
                        minDist -= edgeOffset;
                        // Same falloff as BlendMesh: full flattening up to edgeOffset past the lot
                        // edge, fading to untouched terrain over smoothBorder.
                        float t = Mathf.InverseLerp(smoothBorder, 0f, minDist);
                        float orgHeight = curHeights[j, i];
                        float heightGoal = center.y - zBuffer;
                        float blendHeight = Mathf.InverseLerp(0f, terrainSize.y, heightGoal);
                        curHeights[j, i] = t * blendHeight + (1 - t) * orgHeight;
                    }

                }
            }
            // Set the terrain
            terrain.terrainData.SetHeights(idX - extent, idY - extent, curHeights);
        }

        private void BlendSideWalk(Vector3 transformPos, Mesh blendMesh, float roadWidth, int radius, float zBuffer, float edgeOffset, float smoothBorder)
        {
            int hmWidth = terrain.terrainData.heightmapWidth;
            int hmHeight = terrain.terrainData.heightmapHeight;


            Vector3 terrainPos = terrain.GetPosition();
            Vector3 terrainSize = terrain.terrainData.size;
            int hmResolution = terrain.terrainData.heightmapResolution;
            Vector3 hmScale = terrain.terrainData.heightmapScale;

            Vector3[] blendVertices = blendMesh.vertices;
            for (int i = 0; i < blendVertices.Length; i++)
            {
                // The sidewalk mesh vertices are local to the cell, so the cell position is added
                // to bring them to world space before sampling the terrain.
                blendVertices[i] = blendVertices[i] + transformPos;
            }
            // Blend quad by quad
            for (int i = 0; i < blendVertices.Length - 2; i += 2)
            {
                // Search in area around each quad
                Vector3 averageCenter = blendVertices[i];
                averageCenter += blendVertices[i + 1] + blendVertices[i + 2] + blendVertices[i + 3];
                averageCenter /= 4f;
                // The quad's plane supplies the road surface height at any sample under it.
                Plane tmp = new Plane(blendVertices[i + 1], blendVertices[i + 2], blendVertices[i + 3]);
                // p1 and p2 are the midpoints of the quad's two cross edges. They form the
                // centerline segment used for the distances below.
                Vector3 p1 = (blendVertices[i] + blendVertices[i + 1]) / 2;
                Vector3 p2 = (blendVertices[i + 2] + blendVertices[i + 3]) / 2;
                Vector3 fwdDir = (p2 - p1).normalized;
                Vector3 n = Vector3.Cross(fwdDir, Vector3.up).normalized;

                Vector3 savedPos = Vector3.zero;
                float saveposT = 1f;
                float saveDist = 0f;
                float t = 0f;
                float moveHeight = 0f;
                float nextHeight = 0f;

                Vector3 normPoint = GetNormalizedPositionRelativeToTerrain(averageCenter, terrain);
                // Multiply the normalized position against the heigh tmap resolution to get the actual indexes
                int idX = (int)(normPoint.x * hmWidth);
                int idY = (int)(normPoint.z * hmHeight);


                // Unlike BlendMesh and BlendPoly, radius is not doubled here. The window is radius
                // x radius samples around each quad.
                int extent = radius / 2;

                float[,] curHeights = terrain.terrainData.GetHeights(idX - extent, idY - extent, radius, radius);

                int heightIdx = 0;

                Vector3[] testPoints = new Vector3[curHeights.Length];

                for (int j = 0; j < radius; j++)
                {
                    for (int k = 0; k < radius; k++)
                    {
                        float coordX = (hmWidth / terrainSize.x / hmResolution) + terrainPos.x + (hmScale.x * (idX - extent + k));
                        float coordY = (curHeights[j, k] * terrainSize.y) + terrainPos.y;
                        float coordZ = (hmHeight / terrainSize.z / hmResolution) + terrainPos.z + (hmScale.z * (idY - extent + j));
                        testPoints[heightIdx] = new Vector3(coordX, coordY, coordZ);
                        Vector3 checkPoint = new Vector3(coordX, 0, coordZ);

                        Vector3 p1Flat = new Vector3(p1.x, 0, p1.z);
                        Vector3 p2Flat = new Vector3(p2.x, 0, p2.z);
                        float dist = CiDyUtils.DistanceToLine(checkPoint, p1Flat, p2Flat, ref t, ref saveDist);
                        // Samples are kept only within 20% of the segment length past either end,
                        // and within half width plus offset plus border of the centerline.
                        // Everything else keeps its current height.
                        if (t < -0.2 || t > 1.2 || dist > ((roadWidth / 2) + edgeOffset + smoothBorder))
                        {
                            // Take Edge Offset into account
                            // Ignore and we should keep the current height
                            heightIdx++;
                        }
                        else
                        {
                            /**
							Score my plane intersection
							First get a ray pointing down from testPoint
							Call it testRay
							*/
                            Vector3 posRay = (testPoints[heightIdx] + (Vector3.up * 1000));
                            Ray testRay = new Ray(posRay, Vector3.down);
                            float t2;
                            // nextHeight keeps its value from the previous sample when the
                            // downward ray misses the quad plane.
                            if (tmp.Raycast(testRay, out t2))
                            {
                                nextHeight = (testRay.GetPoint(t2).y) - zBuffer;
                            }
							// Check to see if we are the middle or on the ends
							if (dist <= (roadWidth / 2) + edgeOffset)
							{
								saveposT = 1;
								moveHeight = 0f;
							}
							else
							{
                                
								// Otherwise we need to find the width value at the current point along the normal
								Vector3 p4 = testPoints[heightIdx] + (n * 1000);
								Vector3 p5 = testPoints[heightIdx] + (-n * 1000);
								Vector3 p6 = p1 + (fwdDir * 1000);
								Vector3 p7 = p1 + (-fwdDir * 1000);
								// Finds where the line through the sample, across the road, meets
								// the centerline. From that foot point the ground is sampled just
								// outside the blend band.
								CiDyUtils.LineIntersection(p6, p7, p4, p5, ref savedPos);
								savedPos.y = averageCenter.y;
                                Vector3 posRay2;
								// The sign of saveDist tells which side of the centerline the
								// sample is on, so the ground probe goes out on the same side.
								// When saveDist is exactly 0, moveHeight keeps its previous value.
								if (saveDist > 0)
								{
                                    posRay2 = savedPos + ((-n * ((roadWidth / 2) + edgeOffset + smoothBorder)) + (Vector3.up * 1000));
                                    if (Physics.Raycast(posRay2, Vector3.down, out hit, Mathf.Infinity, roadMask))
									{
                                        moveHeight = hit.point.y;
									}
								}
								if(saveDist < 0)
								{
                                    posRay2 = savedPos + ((n * ((roadWidth / 2) + edgeOffset + smoothBorder)) + (Vector3.up * 1000));
									if (Physics.Raycast(posRay2, Vector3.down, out hit, Mathf.Infinity, roadMask))
									{
                                        moveHeight = hit.point.y;
									}
								}
                                float distOffset = dist - (edgeOffset + (roadWidth / 2));
                                // Alright then we need to calculate the percentages to move vertices from 0 - 1.0 y position
                                float tmpPercent = Mathf.InverseLerp((roadWidth / 2) + smoothBorder, 0f, distOffset);
								saveposT = tmpPercent;
							}
							// Both heights are world y here. Their mix is turned into the 0..1
							// terrain fraction as it is stored, so a kept height stays world y.
							heightIdx++;
							curHeights[j, k] = ((saveposT * nextHeight) + ((1 - saveposT) * moveHeight)) / terrainSize.y;
                        }
                    }
                }
                terrain.terrainData.SetHeights(idX - extent, idY - extent, curHeights);
            }
        }
        // Once a road is placed or updated so should this function
        public void BlendRoad(Mesh blendMesh, float roadWidth, int radius, float zBuffer, float edgeOffset, float smoothBorder)
        {
            // Get the attached terrain component
            int hmWidth = terrain.terrainData.heightmapWidth;
            int hmHeight = terrain.terrainData.heightmapHeight;


            Vector3 terrainPos = terrain.GetPosition();
            Vector3 terrainSize = terrain.terrainData.size;
            int hmResolution = terrain.terrainData.heightmapResolution;
            Vector3 hmScale = terrain.terrainData.heightmapScale;

            Vector3[] blendVertices = blendMesh.vertices;
            // Blend quad by quad
            for (int i = 0; i < blendVertices.Length - 2; i += 2)
            {
                // Search in area around each quad
                Vector3 averageCenter = blendVertices[i];
                averageCenter += blendVertices[i + 1] + blendVertices[i + 2] + blendVertices[i + 3];
                averageCenter /= 4f;
                Plane tmp = new Plane(blendVertices[i + 1], blendVertices[i + 2], blendVertices[i + 3]);
                Vector3 p1 = (blendVertices[i] + blendVertices[i + 1]) / 2;
                Vector3 p2 = (blendVertices[i + 2] + blendVertices[i + 3]) / 2;
                Vector3 fwdDir = (p2 - p1).normalized;
                Vector3 n = Vector3.Cross(fwdDir, Vector3.up).normalized;

                Vector3 savedPos = Vector3.zero;
                float saveposT = 1f;
                float saveDist = 0f;
                float t = 0f;
                float moveHeight = 0f;
                float nextHeight = 0f;

                Vector3 normPoint = GetNormalizedPositionRelativeToTerrain(averageCenter, terrain);
                // Multiply the normalized position against the heigh tmap resolution to get the actual indexes
                int idX = (int)(normPoint.x * hmWidth);
                int idY = (int)(normPoint.z * hmHeight);


                int extent = radius / 2;

                float[,] curHeights = terrain.terrainData.GetHeights(idX - extent, idY - extent, radius, radius);

                int heightIdx = 0;

                Vector3[] testPoints = new Vector3[curHeights.Length];

                for (int j = 0; j < radius; j++)
                {
                    for (int k = 0; k < radius; k++)
                    {
                        float coordX = (hmWidth / terrainSize.x / hmResolution) + terrainPos.x + (hmScale.x * (idX - extent + k));
                        float coordY = (curHeights[j, k] * terrainSize.y) + terrainPos.y;
                        float coordZ = (hmHeight / terrainSize.z / hmResolution) + terrainPos.z + (hmScale.z * (idY - extent + j));
                        testPoints[heightIdx] = new Vector3(coordX, coordY, coordZ);
                        Vector3 checkPoint = new Vector3(coordX, 0, coordZ);
                        // Unlike the sidewalk version, p1 and p2 keep their height when the
                        // distance is measured.
                        float dist = CiDyUtils.DistanceToLine(checkPoint, p1, p2, ref t, ref saveDist);
                        if (t < -0.2 || t > 1.2 || dist > ((roadWidth / 2) + edgeOffset + smoothBorder))
                        {
                            // Take Edge Offset into account
                            // Ignore and we should keep the current height
                            heightIdx++;
                        }
                        else
                        {
                            /**
							Score my plane intersection
							First get a ray pointing down from testPoint
							Call it testRay
							*/
                            Vector3 posRay = (testPoints[heightIdx] + (Vector3.up * 1000));
                            Ray testRay = new Ray(posRay, Vector3.down);
                            float t2;
                            if (tmp.Raycast(testRay, out t2))
                            {
                                nextHeight = (testRay.GetPoint(t2).y) - zBuffer;
                            }
							// Check to see if we are the middle or on the ends
							if (dist <= (roadWidth / 2) + edgeOffset)
							{
								saveposT = 1;
								moveHeight = 0f;
							}
							else
							{
                                
								// Otherwise we need to find the width value at the current point along the normal
								Vector3 p4 = testPoints[heightIdx] + (n * 1000);
								Vector3 p5 = testPoints[heightIdx] + (-n * 1000);
								Vector3 p6 = p1 + (fwdDir * 1000);
								Vector3 p7 = p1 + (-fwdDir * 1000);
								CiDyUtils.LineIntersection(p6, p7, p4, p5, ref savedPos);
								savedPos.y = averageCenter.y;
                                Vector3 posRay2;
								if (saveDist > 0)
								{
                                    posRay2 = savedPos + ((-n * ((roadWidth / 2) + edgeOffset + smoothBorder)) + (Vector3.up * 1000));
                                    if (Physics.Raycast(posRay2, Vector3.down, out hit, Mathf.Infinity, roadMask))
									{
                                        moveHeight = hit.point.y;
									}
								}
								if(saveDist < 0)
								{
                                    posRay2 = savedPos + ((n * ((roadWidth / 2) + edgeOffset + smoothBorder)) + (Vector3.up * 1000));
									if (Physics.Raycast(posRay2, Vector3.down, out hit, Mathf.Infinity, roadMask))
									{
                                        moveHeight = hit.point.y;
									}
								}
                                float distOffset = dist - (edgeOffset + (roadWidth / 2));
                                // Alright then we need to calculate the percentages to move vertices from 0 - 1.0 y position
                                float tmpPercent = Mathf.InverseLerp((roadWidth / 2) + smoothBorder, 0f, distOffset);
								saveposT = tmpPercent;
							}
							heightIdx++;
							curHeights[j, k] = ((saveposT * nextHeight) + ((1 - saveposT) * moveHeight)) / terrainSize.y;
                        }
                    }
                }
                terrain.terrainData.SetHeights(idX - extent, idY - extent, curHeights);
            }
        }

        // Function to convert 3d terrain points to normalized postions that can be used to index all the height points
        // And multiply against
        /**
		heightmap coordinate = ((float)heightmapTerrainArea / terrainSize) * heightmapCurrentPosition
		This normalizes the 3d terrain units to a constant i.e. 1 then we move that constant to current position
		*/
        protected Vector3 GetNormalizedPositionRelativeToTerrain(Vector3 pos, Terrain terrain)
        {
            // Converts a world point to 0..1 fractions of the terrain size. With the terrain at
            // the origin and 1000 wide, x = 250 gives 0.25, which is index 128 on a 513-wide
            // heightmap.
            Vector3 tempCoord = (pos - terrain.transform.position);
            Vector3 coord;
            coord.x = tempCoord.x / terrain.terrainData.size.x;
            coord.y = tempCoord.y / terrain.terrainData.size.y;
            coord.z = tempCoord.z / terrain.terrainData.size.z;
            return coord;
        }
        #endregion

        #region Raycast Path Placing

        // Function 1
        // This function is going to receive 2 incoming points. Then sample unevenly between them
        // Firing rays from point to point
        // Casting rays spread apart by the devAngle value skimming the clostest to average height above
        private Vector3 SampleEvenDiffHeight(Vector3 srt, Vector3 dst)
        {
            // First find the 0 degree ray
            float dist = Vector3.Distance(srt, dst);
            // bestDev is the climb per step that spreads the height difference evenly. A distance
            // of 50 at fovRange 2.5 gives 20 steps, and a 10 unit height difference gives 0.5 per
            // step.
            float pSample = dist / fovRange;
            float yDiff = Mathf.Abs(srt.y - dst.y);
            float bestDev = yDiff / pSample;
            Vector3 curRay = (new Vector3(dst.x, srt.y, dst.z) - srt).normalized;
            Vector3 perpRay = Vector3.Cross(curRay, Vector3.up);
            // Move the ray down by the fov Range
            Vector3 rightRay = srt + (curRay * fovRange) + (perpRay * fovRange);
            Vector3 leftRay = srt + (curRay * fovRange) + ((-perpRay) * fovRange);
            Vector3 left = (rightRay - srt);
            Vector3 right = (leftRay - srt);
            float leftAngleDir = Vector3.Angle(left, right);
            // Splits the fan into nSample rays. At 90 degrees and nSample 20 the step is about 4.7
            // degrees. nSample must be at least 2, or this divides by zero.
            float divider = leftAngleDir / (nSample - 1);
            Vector3 normLR = Vector3.Cross(left, right);
            Quaternion rotateAmt = Quaternion.AngleAxis(divider, normLR);

            float bestDevScore = Mathf.Infinity;
            float bestDegScore = 360f;
            // Sentinel meaning no ray hit. It is also returned as is when nothing is found, so
            // callers get this point back.
            Vector3 bestPoint = new Vector3(-999, 999, -999);
            for (int i = 0; i < nSample; i++)
            {
                Vector3 tmpPos = srt + left;
                // Each ray starts slopeHeight above the start height so that it comes down onto
                // the terrain even on steep rises.
                tmpPos.y += slopeHeight;
                if (Physics.Raycast(tmpPos, Vector3.down, out sampleHit, Mathf.Infinity, roadMask))
                {
                    Vector3 rayWithHeight = ((new Vector3(sampleHit.point.x, 0, sampleHit.point.z))
                                             - (new Vector3(srt.x, 0, srt.z)));
                    Vector3 dstRay = new Vector3(dst.x, srt.y, dst.z) - srt;
                    float horDisrep = Vector3.Angle(rayWithHeight, dstRay);
                    // Score is how far the whole-unit climb to this hit is from the even per-step
                    // climb. Ties go to the ray closest to the straight line toward dst.
                    float yDev = Mathf.Abs(Mathf.Floor(sampleHit.point.y - srt.y) - bestDev);
                    if (yDev < bestDevScore)
                    {
                        bestDevScore = yDev;
                        bestDegScore = horDisrep;
                        bestPoint = sampleHit.point;
                    }
                    else if (yDev == bestDevScore)
                    {
                        if (horDisrep < bestDegScore)
                        {
                            bestDevScore = yDev;
                            bestDegScore = horDisrep;
                            bestPoint = sampleHit.point;
                        }
                    }
                }
                left = rotateAmt * left;
            }
            if (bestPoint != new Vector3(-999, 999, -999))
            {
                return bestPoint;
            }
            Debug.LogWarning("No position found in sampling");
            return bestPoint;
        }

        private Vector3 SampleMinDiffHeight(Vector3 srt, Vector3 dst)
        {
            Vector3 curRay = (new Vector3(dst.x, srt.y, dst.z) - srt).normalized;
            Vector3 perpRay = Vector3.Cross(curRay, Vector3.up);
            // Move the ray down by the fov Range
            Vector3 rightRay = srt + (curRay * fovRange) + (perpRay * fovRange);
            Vector3 leftRay = srt + (curRay * fovRange) + ((-perpRay) * fovRange);
            Vector3 left = (rightRay - srt);
            Vector3 right = (leftRay - srt);
            float leftAngleDir = Vector3.Angle(left, right);
            float divider = leftAngleDir / (nSample - 1);
            Vector3 normLR = Vector3.Cross(left, right);
            Quaternion rotateAmt = Quaternion.AngleAxis(divider, normLR);

            float bestDevScore = Mathf.Infinity;
            float bestDegScore = 360f;
            Vector3 bestPoint = new Vector3(-999, 999, -999);
            for (int i = 0; i < nSample; i++)
            {
                Vector3 tmpPos = srt + left;
                tmpPos.y += slopeHeight;
                if (Physics.Raycast(tmpPos, Vector3.down, out sampleHit, Mathf.Infinity, roadMask))
                {
                    Vector3 rayWithHeight = ((new Vector3(sampleHit.point.x, 0, sampleHit.point.z))
                                             - (new Vector3(srt.x, 0, srt.z)));
                    Vector3 dstRay = new Vector3(dst.x, srt.y, dst.z) - srt;
                    float horDisrep = Vector3.Angle(rayWithHeight, dstRay);
                    // Prefers the smallest whole-unit height change from the start. A hit replaces
                    // the best one only when it is no worse both in height change and in deviation
                    // from the straight line.
                    float yDev = Mathf.Abs(Mathf.Floor(sampleHit.point.y - srt.y));
                    if (yDev <= bestDevScore && horDisrep <= bestDegScore)
                    {
                        bestDevScore = yDev;
                        bestDegScore = horDisrep;
                        bestPoint = sampleHit.point;
                    }
                }
                left = rotateAmt * left;
            }
            if (bestPoint != new Vector3(-999, 999, -999))
            {
                return bestPoint;
            }
            Debug.LogWarning("No position found in sampling");
            return bestPoint;
        }

        private Vector3 SampleMinHeight(Vector3 srt, Vector3 dst)
        {
            Vector3 curRay = (new Vector3(dst.x, srt.y, dst.z) - srt).normalized;
            Vector3 perpRay = Vector3.Cross(curRay, Vector3.up);
            // Move the ray down by the fov Range
            Vector3 rightRay = srt + (curRay * fovRange) + (perpRay * fovRange);
            Vector3 leftRay = srt + (curRay * fovRange) + ((-perpRay) * fovRange);
            Vector3 left = (rightRay - srt);
            Vector3 right = (leftRay - srt);
            float leftAngleDir = Vector3.Angle(left, right);
            float divider = leftAngleDir / (nSample - 1);
            Vector3 normLR = Vector3.Cross(left, right);
            Quaternion rotateAmt = Quaternion.AngleAxis(divider, normLR);

            float bestDevScore = Mathf.Infinity;
            float bestDegScore = 360f;
            Vector3 bestPoint = new Vector3(-999, 999, -999);
            for (int i = 0; i < nSample; i++)
            {
                Vector3 tmpPos = srt + left;
                tmpPos.y += slopeHeight;
                if (Physics.Raycast(tmpPos, Vector3.down, out sampleHit, Mathf.Infinity, roadMask))
                {
                    Vector3 rayWithHeight = ((new Vector3(sampleHit.point.x, 0, sampleHit.point.z))
                                             - (new Vector3(srt.x, 0, srt.z)));
                    Vector3 dstRay = new Vector3(dst.x, srt.y, dst.z) - srt;
                    float horDisrep = Vector3.Angle(rayWithHeight, dstRay);
                    // Scores the absolute floored height of the hit, so the lowest ground wins,
                    // again only when the angle to dst is no worse.
                    float yDev = Mathf.Abs(Mathf.Floor(sampleHit.point.y));
                    if (yDev <= bestDevScore && horDisrep <= bestDegScore)
                    {
                        bestDevScore = yDev;
                        bestDegScore = horDisrep;
                        bestPoint = sampleHit.point;
                    }
                }
                left = rotateAmt * left;
            }
            if (bestPoint != new Vector3(-999, 999, -999))
            {
                return bestPoint;
            }
            Debug.LogWarning("No position found in sampling");
            return bestPoint;
        }

        // This function is going to plot a series of micropoints between a and b
        // Keeping heights under the path
        public List<Vector3> PlotPath(CiDyNode srtNode, CiDyNode dstNode)
        {
            Vector3 srt = srtNode.position;
            Vector3 dst = dstNode.position;
            // Project the first
            List<Vector3> path = new List<Vector3>();
            List<Vector3> dstPath = new List<Vector3>();
            float dist = Vector3.Distance(srt, dst);
            // dSample caps the number of steps at distance / fovRange. Sampling stops early once
            // the two fronts are within two fovRange steps of each other.
            dSample = Mathf.FloorToInt(dist / fovRange);
            dSnap = fovRange * 2;
            bool srtOrDst = false;
            path.Add(srt);
            dstPath.Add(dst);
            for (int i = 0; i < dSample; i++)
            {
                float distToDst = Vector3.Distance(dst, srt);
                if (distToDst <= dSnap)
                {
                    break;
                }
                if (sampleType == HeightSample.MinElevation)
                {
                    if (!srtOrDst)
                    {
                        srt = SampleMinHeight(srt, dst);
                        path.Add(srt);
                        srtOrDst = true;
                    }
                    else
                    {
                        dst = SampleMinHeight(dst, srt);
                        dstPath.Add(dst);
                        srtOrDst = false;
                    }
                }
                else if (sampleType == HeightSample.MinElevationDiff)
                {
                    if (!srtOrDst)
                    {
                        srt = SampleMinDiffHeight(srt, dst);
                        path.Add(srt);
                        srtOrDst = true;
                    }
                    else
                    {
                        dst = SampleMinDiffHeight(dst, srt);
                        dstPath.Add(dst);
                        srtOrDst = false;
                    }
                }
                else if (sampleType == HeightSample.EvenElevation)
                {
                    if (!srtOrDst)
                    {
                        srt = SampleEvenDiffHeight(srt, dst);
                        path.Add(srt);
                        srtOrDst = true;
                    }
                    else
                    {
                        dst = SampleEvenDiffHeight(dst, srt);
                        dstPath.Add(dst);
                        srtOrDst = false;
                    }
                }
                // A sample that found no ground is not kept, and the sampling stops there
                if (path[path.Count - 1] == new Vector3(-999, 999, -999))
                {
                    path.RemoveAt(path.Count - 1);
                    break;
                }
                if (dstPath[dstPath.Count - 1] == new Vector3(-999, 999, -999))
                {
                    dstPath.RemoveAt(dstPath.Count - 1);
                    break;
                }
            }
            for (int i = dstPath.Count - 1; i >= 0; i--)
            {
                path.Add(dstPath[i]);
            }
            return path;
        }
        #endregion

        #region Editor Functions

        public bool CanMove(ref CiDyNode moveData, Vector3 newPos)
        {
            CiDyNode tmpNode = NewNode("V" + nodeCount2, newPos, nodeCount2);
            CiDyEdge testEdge = new CiDyEdge(moveData, tmpNode);
            if (EdgeIntersection(testEdge))
            {
                Debug.LogWarning("Cannot Move Node to new position as this will cause road intersections");
                tmpNode.DestroyNode();
                return false;
            }
            // Copy the edge list and work on that instead
            List<CiDyEdge> tmpEdges = new List<CiDyEdge>(graphEdges);
            for (int i = 0; i < moveData.adjacentNodes.Count; i++)
            {
                CiDyNode curDestination = moveData.adjacentNodes[i];
                testEdge = new CiDyEdge(moveData, curDestination);
                for (int g = 0; g < tmpEdges.Count; g++)
                {
                    if (testEdge.name == tmpEdges[g].name)
                    {
                        tmpEdges.RemoveAt(g);
                        break;
                    }
                }
            }
            for (int i = 0; i < moveData.adjacentNodes.Count; i++)
            {
                CiDyNode curDestination = moveData.adjacentNodes[i];
                testEdge = new CiDyEdge(tmpNode, curDestination);
                if (EdgeIntersection(testEdge, tmpEdges))
                {
                    Debug.LogWarning("Cannot Move Node to new position as this will cause road intersections 2 =" + testEdge.name);
                    tmpNode.DestroyNode();
                    return false;
                }
            }
            tmpNode.DestroyNode();
            return true;
        }

        /// <summary>
        /// All three checks must pass before MoveNode. A failing move leaves the node and its roads
        /// unchanged.
        /// </summary>
        public bool MovedNode(ref CiDyNode nodeData, Vector3 newPos)
        {
            if (nodeData.adjacentNodes.Count > 0)
            {
                // Check the angle test to make sure it works
                if (NodeAngleTest(ref nodeData, newPos))
                {
                    Debug.LogWarning("Cannot Move Node as this exceeds Angle Limits");
                    return false;
                }
                // Then Check the node path spacing
                if (!NodePlacement(ref nodeData, newPos))
                {
                    Debug.LogWarning("Cannot Move Node New Position Too Close with other Graph Nodes");
                    return false;
                }

                if (!CanMove(ref nodeData, newPos))
                {
                    Debug.LogWarning("Cannot Move Node New Roads Will Cause Intersection");
                    return false;
                }
            }
            // Change the masterNode position in the actual data to represent the new location
            nodeData.MoveNode(newPos);



            // Change the road to reflect the changes to the node
            // Loop through the adjacent nodes
            if (nodeData.adjacentNodes.Count > 0)
            {
                // Keep track of the roads to replot
                CiDyRoad[] roadReplots = new CiDyRoad[nodeData.adjacentNodes.Count];
                for (int i = 0; i < nodeData.adjacentNodes.Count; i++)
                {
                    CiDyNode adjNode = nodeData.adjacentNodes[i];
                    CiDyEdge tmpEdge = new CiDyEdge(nodeData, adjNode);
                    GameObject found = roads.Find(x => x.name == tmpEdge.name);
                    // We need to replot the road based on the nodeData
                    List<Vector3> roadPath = new List<Vector3>();
                    // We need to convert from global points into smaller workable points
                    Vector3 middle = (nodeData.position + adjNode.position) / 2;
                    roadPath.Add(nodeData.position);
                    roadPath.Add((nodeData.position + middle) / 2);
                    roadPath.Add((middle + adjNode.position) / 2);
                    roadPath.Add(adjNode.position);
                    CiDyRoad curSelectedRoad = found.GetComponent<CiDyRoad>();
                    curSelectedRoad.ReplotRoad(roadPath);
                    roadReplots[i] = curSelectedRoad;
                }

                // After we replot the road we need to go back and update the node positions along the road
                for (int i = 0; i < roadReplots.Length; i++)
                {
                    roadReplots[i].UpdateRoadNodes();
                }

                // After every modification of roads and nodes we need to update the cells containing the node
                UpdateNodesCell(nodeData);

            }
            return true;
        }

        // Assuming we have a master node passed to us
        // Perform a destroy operation
        public void DestroyMasterNode(CiDyNode oldNode)
        {
            // Removes the link from each neighbour, then the road object and the edge with the
            // same name. The road GameObjects are named after their edge.
            if (oldNode.adjacentNodes.Count > 0)
            {
                for (int i = 0; i < oldNode.adjacentNodes.Count; i++)
                {
                    CiDyNode adjNode = oldNode.adjacentNodes[i];
                    if (adjNode != null)
                    {
                        adjNode.RemoveNode(oldNode);
                        CiDyEdge tmpEdge = new CiDyEdge(oldNode, adjNode);
                        RemoveRoad(tmpEdge.name);
                        RemoveEdge(tmpEdge);
                    }
                }
            }

            oldNode.DestroyNode();
            masterGraph.Remove(oldNode);
        }

        // Returns the sum of the normalized directions to the neighbouring points
        private Vector3 AngleBisector(Vector3 predPos, Vector3 curPos, Vector3 succPos)
        {
            Vector3 va = (predPos - curPos).normalized;
            Vector3 vc = (succPos - curPos).normalized;
            Vector3 sum = va + vc;
            return sum;
        }

        // This function is going to take the passed in forward vector
        // And use the cross product with the up vector
        // to determine whether the target direction is to the left or right
        // Returns -1, 0 or 1
        private float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
        {
            Vector3 perp = Vector3.Cross(fwd, targetDir);
            float dir = Vector3.Dot(perp, up);
            if (dir > 0f)
            {
                return 1f;
            }
            else if (dir < 0f)
            {
                return -1f;
            }
            else
            {
                return 0f;
            }
        }

        // This function is going to take 4 vector3's
        // The first two vector3 points will compose one line
        // The last two vector points will compose another line
        // Returns the sum of both normalized line directions
        private Vector3 AngleBisector2(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            Vector3 va = (a - b).normalized;
            Vector3 vc = (d - c).normalized;
            Vector3 sum = va + vc;
            return sum;
        }

        ////////////////////////////////////////////////////////////////////////////////////////
        //								Function to find the minmium distance to a line      //
        //															   	from a given point     //
        //														                               //
        /////////////////////////////////////////////////////////////////////////////////////
        public float DistanceToLine(Vector3 p, Vector3 endA, Vector3 endB)
        {
            float A = p.x - endA.x;
            float B = p.z - endA.z;
            float C = endB.x - endA.x;
            float D = endB.z - endA.z;

            float dot = A * C + B * D;
            float len_sq = C * C + D * D;
            float param = dot / len_sq;
            // The projection parameter is rounded to two decimals.
            param = Mathf.Round(param * 100f) / 100f;

            // Perpendicular distance from the point to the line on the XZ plane
            float formula = Mathf.Abs(((endB.x - endA.x) * (endA.z - p.z)) - ((endA.x - p.x) * (endB.z - endA.z)))
                            / (Mathf.Sqrt(Mathf.Pow(endB.x - endA.x, 2) + Mathf.Pow(endB.z - endA.z, 2)));
            formula = Mathf.Round(formula * 100f) / 100f;
            return formula;
        }
        #endregion

        #region Subdividing Regions
        ///<summary>
        ///Subdivides the currently selected region based on lot size into multple regions recursively
        ///</summary>
        ///
        public List<List<CiDyNode>> SubdivideLots(List<CiDyNode> blockRegion, float lotWidth, float lotDepth,
        ref List<List<CiDyNode>> greenSpace)
        {
            // Links the region into a ring through succNode and marks every side as road facing
            // before splitting.
            for (int i = 0; i < blockRegion.Count; i++)
            {
                CiDyNode curNode = blockRegion[i];
                if (i == blockRegion.Count - 1)
                {
                    curNode.succNode = blockRegion[0];
                }
                else
                {
                    curNode.succNode = blockRegion[i + 1];
                }
                // First to keep this simple just test everytthing as having road access
                curNode.roadAccess = true;
            }

            // Clamp the deviance
            lotDeviance = Mathf.Clamp(lotDeviance, 0.1f, 0.9f);



            // Push all the new regions onto a queue
            // Find the longest edge, and split the region at a lot sized position along it
            // Regions with road access go back into the queue, the others become green space
            List<List<CiDyNode>> allRegions = new List<List<CiDyNode>>();
            allRegions.Add(blockRegion);
            List<CiDyNode> currentRegion = new List<CiDyNode>();
            List<List<CiDyNode>> finalRegions = new List<List<CiDyNode>>();
            greenSpace = new List<List<CiDyNode>>(0);
            float width = 0f;
            // Regions are handled as a queue. A region whose road edge fits one lot width and
            // whose other edges fit one lot depth is final. Otherwise it is split, and only pieces
            // that still touch a road go back into the queue.
            while (allRegions.Count > 0)
            {
                currentRegion = allRegions[0];
                List<CiDyNode> longestEdge = GetLongestRoad(currentRegion);

                if (longestEdge.Count > 0)
                {
                    // When the road front already fits one lot, the region is split along its
                    // depth instead, using the longest side without road access.
                    if (longestEdge[0].edgeLength <= lotWidth)
                    {
                        longestEdge = GetLongestNonRoad(currentRegion);
                        if (longestEdge[0].edgeLength <= lotDepth)
                        {
                            finalRegions.Add(currentRegion);
                            allRegions.RemoveAt(0);

                            continue;
                        }
                        width = lotDepth;
                    }
                    else
                    {
                        width = lotWidth;
                    }
                }
                else
                {
                    longestEdge = GetLongestNonRoad(currentRegion);
                    if (longestEdge[0].edgeLength <= lotDepth)
                    {
                        finalRegions.Add(currentRegion);
                        allRegions.RemoveAt(0);
                        continue;
                    }
                    width = lotDepth;
                }
                Vector3 p1 = CalcSplitPoint(longestEdge, width, lotDeviance);
                // The split line runs perpendicular to the chosen edge through p1.
                Vector3 p2 = p1 + longestEdge[0].perpendicular;
                List<List<CiDyNode>> newRegions = SplitRegion(currentRegion, p1, p2);
                allRegions.RemoveAt(0);
                for (int i = 0; i < newRegions.Count; i++)
                {
                    List<CiDyNode> tmpRegion = newRegions[i];
                    if (HasRoadAccess(tmpRegion))
                    {
                        allRegions.Add(tmpRegion);
                    }
                    else
                    {
                        // Pieces with no road access are kept as green space rather than lots.
                        greenSpace.Add(tmpRegion);
                    }
                }
            }
            return finalRegions;
        }

        public List<List<CiDyNode>> SubdivideLots(List<CiDyNode> blockRegion, float lotWidth, float lotDepth)
        {
            for (int i = 0; i < blockRegion.Count; i++)
            {
                CiDyNode curNode = blockRegion[i];
                if (i == blockRegion.Count - 1)
                {
                    curNode.succNode = blockRegion[0];
                }
                else
                {
                    curNode.succNode = blockRegion[i + 1];
                }
                // First to keep this simple just test everytthing as having road access
                curNode.roadAccess = true;
            }

            // Clamp the deviance
            lotDeviance = Mathf.Clamp(lotDeviance, 0.1f, 0.9f);



            // Push all the new regions onto a queue
            // Find the longest edge, and split the region at a lot sized position along it
            // Regions with road access go back into the queue, the others are dropped
            List<List<CiDyNode>> allRegions = new List<List<CiDyNode>>();

            allRegions.Add(blockRegion);
            List<CiDyNode> currentRegion = new List<CiDyNode>();
            List<List<CiDyNode>> finalRegions = new List<List<CiDyNode>>();
            float width = 0f;
            while (allRegions.Count > 0)
            {
                currentRegion = allRegions[0];
                List<CiDyNode> longestEdge = GetLongestRoad(currentRegion);

                if (longestEdge.Count > 0)
                {
                    if (longestEdge[0].edgeLength <= lotWidth)
                    {
                        longestEdge = GetLongestNonRoad(currentRegion);
                        if (longestEdge[0].edgeLength <= lotDepth)
                        {
                            finalRegions.Add(currentRegion);
                            allRegions.RemoveAt(0);

                            continue;
                        }
                        width = lotDepth;
                    }
                    else
                    {
                        width = lotWidth;
                    }
                }
                else
                {
                    longestEdge = GetLongestNonRoad(currentRegion);
                    if (longestEdge[0].edgeLength <= lotDepth)
                    {
                        finalRegions.Add(currentRegion);
                        allRegions.RemoveAt(0);
                        continue;
                    }
                    width = lotDepth;
                }
                Vector3 p1 = CalcSplitPoint(longestEdge, width, lotDeviance);
                Vector3 p2 = p1 + longestEdge[0].perpendicular;
                List<List<CiDyNode>> newRegions = SplitRegion(currentRegion, p1, p2);
                allRegions.RemoveAt(0);
                for (int i = 0; i < newRegions.Count; i++)
                {
                    List<CiDyNode> tmpRegion = newRegions[i];
                    if (HasRoadAccess(tmpRegion))
                    {
                        allRegions.Add(tmpRegion);
                    }
                    else
                    {
                        // In this overload, pieces with no road access are cleared and dropped.
                        DeleteRegion(tmpRegion);
                    }
                }
            }
            return finalRegions;
        }

        // This function is going to take in one region where all nodes have already been labeled as having road access
        // We need to find the longest node path that has road access
        private List<CiDyNode> GetLongestRoad(List<CiDyNode> region)
        {
            List<CiDyNode> longestEdge = new List<CiDyNode>(0);
            float longestDist = 0f;
            float currentDist = 0f;
            List<CiDyNode> currentRoadEdge = new List<CiDyNode>(0);
            for (int i = 0; i < region.Count; i++)
            {
                CiDyNode curNode = region[i];
                if (curNode.isCorner)
                {
                    if (curNode.succNode.roadAccess)
                    {
                        // If current road edge is off, start a new road edge
                        // If current road edge is on, just update it
                        if (currentRoadEdge.Count == 0)
                        {
                            currentRoadEdge.Add(curNode);
                            currentDist += Vector3.Distance(curNode.position, curNode.succNode.position);
                        }
                        else
                        {
                            currentRoadEdge.Add(curNode);
                            if (currentDist > longestDist)
                            {
                                longestDist = currentDist;
                                longestEdge = new List<CiDyNode>(currentRoadEdge);
                                longestEdge[0].edgeLength = Mathf.Round(currentDist * 100f) / 100f;
                            }
                            currentDist = 0f;

                            currentRoadEdge.Clear();
                            // A run that would start at the last node is not opened.
                            if (i != region.Count - 1)   // Just ignore the edge if we end the region there
                            {
                                currentRoadEdge.Add(curNode);
                                currentDist += Vector3.Distance(curNode.position, curNode.succNode.position);
                            }
                        }
                    }
                    else if (currentRoadEdge.Count > 0)
                    {
                        currentRoadEdge.Add(curNode);
                        if (currentDist > longestDist)
                        {
                            longestDist = currentDist;
                            longestEdge = new List<CiDyNode>(currentRoadEdge);
                            longestEdge[0].edgeLength = Mathf.Round(currentDist * 100f) / 100f;
                        }
                        currentDist = 0f;
                        // End the currentRoadEdge path
                        currentRoadEdge.Clear();
                    }
                }
                else if (currentRoadEdge.Count > 0)
                {
                    currentRoadEdge.Add(curNode);
                    currentDist += Vector3.Distance(curNode.position, curNode.succNode.position);
                }
            }
            return longestEdge;
        }
        // On top of Getting the longest cylce path with road access
        // We have to check to see what the longest edge is for non road
        //access cycle's that have yet to split

        private List<CiDyNode> GetLongestNonRoad(List<CiDyNode> region)
        {
            List<CiDyNode> longestEdge = new List<CiDyNode>(0);
            float longestDist = 0f;
            float currentDist = 0f;
            List<CiDyNode> currentRoadEdge = new List<CiDyNode>(0);
            for (int i = 0; i < region.Count; i++)
            {
                CiDyNode curNode = region[i];
                if (curNode.isCorner)
                {
                    if (!curNode.succNode.roadAccess)
                    {
                        // If current road edge is off, start a new road edge
                        // If current road edge is on, just update it
                        if (currentRoadEdge.Count == 0)
                        {
                            currentRoadEdge.Add(curNode);
                            currentDist += Vector3.Distance(curNode.position, curNode.succNode.position);
                        }
                        else
                        {
                            currentRoadEdge.Add(curNode);
                            if (currentDist > longestDist)
                            {
                                longestDist = currentDist;
                                longestEdge = new List<CiDyNode>(currentRoadEdge);
                                longestEdge[0].edgeLength = Mathf.Round(currentDist * 100f) / 100f;
                            }
                            currentDist = 0f;

                            currentRoadEdge.Clear();
                            if (i != region.Count - 1)   // Just ignore the edge if we end the region there
                            {
                                currentRoadEdge.Add(curNode);
                                currentDist += Vector3.Distance(curNode.position, curNode.succNode.position);
                            }
                        }
                    }
                    else if (currentRoadEdge.Count > 0)
                    {
                        currentRoadEdge.Add(curNode);
                        if (currentDist > longestDist)
                        {
                            longestDist = currentDist;
                            longestEdge = new List<CiDyNode>(currentRoadEdge);
                            longestEdge[0].edgeLength = Mathf.Round(currentDist * 100f) / 100f;
                        }
                        currentDist = 0f;
                        // End the currentRoadEdge path
                        currentRoadEdge.Clear();
                    }
                }
                else if (currentRoadEdge.Count > 0)
                {
                    currentRoadEdge.Add(curNode);
                    currentDist += Vector3.Distance(curNode.position, curNode.succNode.position);
                }
            }
            // Falls back to the longest road run when every side has road access.
            if (longestEdge.Count == 0)
            {
                longestEdge = GetLongestRoad(region);
            }
            return longestEdge;
        }

        // This function is going to calculate where to split the longestEdge
        private Vector3 CalcSplitPoint(List<CiDyNode> longestEdge, float splitSize, float lotDeviance)
        {
            // Normalize the length of the longestEdge by the splitsize
            float numberOfLots = Mathf.Round(longestEdge[0].edgeLength / splitSize);
            float lotSize = 1f / numberOfLots;
            // halfway depends on numberOfLots is odd or even
            // Round up to the closest whole number then mod out and divide by 2
            float halfWay = Mathf.Round(numberOfLots / 2f) * lotSize;

            Vector3 dirVector3 = longestEdge[longestEdge.Count - 1].position - longestEdge[0].position;
            // The perpendicular is stored on the first edge node. The caller reads it back to
            // build the split line.
            longestEdge[0].perpendicular = Vector3.Cross(Vector3.up, dirVector3);
            return longestEdge[0].position + ( dirVector3 * (halfWay + (lotDeviance * lotSize )));
        }

        // This function will return a new set based on both input points p1 and p2 bound against the
        // Given region
        ///<summary>
        ///sorts the two separate regions , then forms 1 or 2 lists based on the points given
        ///</summary>
        /// <remarks>
        /// Every node gets an 's' value telling on which side of the split line it lies.
        /// Where a node and its successor lie on different sides a crossover node is inserted between them.
        /// The crossovers are sorted by their 'r' value along the split line and linked in pairs,
        /// then every closed loop of successor nodes is returned as a new region.
        /// </remarks>
        private List<List<CiDyNode>> SplitRegion(List<CiDyNode> region, Vector3 p1, Vector3 p2)
        {
            List<CiDyNode> crossOvers = new List<CiDyNode>();
            Vector3 line = p2 - p1;
            float lineMag = line.sqrMagnitude;
            // First label all the crossunders
            for (int i = 0; i < region.Count; i += 2)
            {
                CiDyNode curNode = region[i];
                CiDyNode curNode2 = curNode.succNode;
                float s = ((p1.x - p2.x) * (curNode.position.z - p1.z) - (p1.z - p2.z) * (curNode.position.x - p1.x)) / lineMag;
                s = Mathf.Round(s * 100f) / 100f;
                curNode.s = s;
                s = ((p1.x - p2.x) * (curNode2.position.z - p1.z) - (p1.z - p2.z) * (curNode2.position.x - p1.x)) / lineMag;
                s = Mathf.Round(s * 100f) / 100f;
                curNode2.s = s;
            }

            // Now we need to start splitting the region into two parts
            for (int i = 0; i < region.Count; i++)
            {
                CiDyNode curNode = region[i];
                CiDyNode succNode = curNode.succNode;
                // A sign change between a node and its successor means the side crosses the split
                // line. Zero counts with the negative side.
                if ((curNode.s > 0 && succNode.s <= 0) || (curNode.s <= 0 && succNode.s > 0))
                {
                    Vector3 dir = succNode.position - curNode.position;
                    float denom = line.x * dir.z - line.z * dir.x;
                    Vector3 point = p1 - curNode.position;
                    float t = (point.z * line.x - point.x * line.z) / denom;
                    float r = (point.z * dir.x - point.x * dir.z) / denom;
                    CiDyNode tmpParent;
                    // When an end point lies on the line it becomes the crossover itself, so no
                    // duplicate node is inserted there.
                    if (curNode.s == 0)
                    {
                        tmpParent = curNode;
                    }
                    else if (succNode.s == 0)
                    {
                        tmpParent = succNode;
                    }
                    else
                    {
                        tmpParent = NewNode("V" + nodeCount2, curNode.position + t * dir, nodeCount2);
                        tmpParent.name = "V" + nodeCount2;
                        curNode.succNode = tmpParent;
                        tmpParent.succNode = succNode;
                        // The new node is inserted into the list as well as the ring, and i is
                        // advanced past it so the side is not tested twice.
                        region.Insert(i, tmpParent);
                        i++;
                    }

                    // By default the fwdNode will already be labeled with roadAccess, here we need to set it correctly
                    tmpParent.r = r;
                    tmpParent.roadAccess = curNode.roadAccess;
                    tmpParent.isCorner = true;
                    crossOvers.Add(tmpParent);
                }

            }

            // At this point we can sort the list of crossOvers based on R score
            // Sort them with r value to distinguish top and bottom
            crossOvers = crossOvers.OrderBy(x => x.r).ToList();
            // Now we need to preserve and divide the sides of the region
            for (int i = 0; i < region.Count; i++)
            {
                CiDyNode curNode = region[i];
                CiDyNode fwdNode = curNode.succNode;
                // s is reset to 0 on every node so it can be reused as the visited flag in the
                // walk below.
                curNode.s = 0f;
                fwdNode.s = 0f;
            }

            // Now go through the crossOvers and cut them in half
            for (int i = 0; i < crossOvers.Count; i += 2)
            {
                CiDyNode laggerNode = crossOvers[i];
                CiDyNode fwdNode = crossOvers[i + 1];
                // Now Save the successor nodes into memory
                CiDyNode ogLaggerNext = NewNode("V" + nodeCount2, laggerNode.position, nodeCount2);
                ogLaggerNext.name = "V" + nodeCount2;
                ogLaggerNext.succNode = laggerNode.succNode;
                ogLaggerNext.roadAccess = laggerNode.roadAccess;

                CiDyNode ogFwdNext = NewNode("V" + nodeCount2, fwdNode.position, nodeCount2);
                ogFwdNext.name = "V" + nodeCount2;
                ogFwdNext.succNode = fwdNode.succNode;
                ogFwdNext.roadAccess = fwdNode.roadAccess;

                if (laggerNode.isCorner)
                {
                    ogLaggerNext.isCorner = true;
                }
                if (fwdNode.isCorner)
                {
                    ogFwdNext.isCorner = true;
                }
                laggerNode.succNode = ogFwdNext;
                laggerNode.roadAccess = false;
                fwdNode.succNode = ogLaggerNext;
                fwdNode.roadAccess = false;
            }
            // Now we can split all the regions up
            // Traverse down the successors from each crossover to collect the regions
            List<List<CiDyNode>> outLists = new List<List<CiDyNode>>();
            foreach (CiDyNode curNode in crossOvers)
            {
                // Create a tmp list to return at the end
                List<CiDyNode> tmpList = new List<CiDyNode>();
                CiDyNode tmpNode = curNode;
                bool negDone = false;
                // Follows successors from each crossover until it comes back. A loop that runs
                // into an already visited node was collected from another crossover and is
                // skipped.
                do
                {
                    // Test to see if this node was already visited
                    if (tmpNode.s > 0)
                    {
                        negDone = true;
                        break;
                    }
                    // We are going down the successor
                    tmpNode.s = 1;
                    tmpNode = tmpNode.succNode;
                    tmpList.Add(tmpNode);
                } while (tmpNode != curNode);
                if (!negDone)
                {
                    outLists.Add(tmpList);
                }
            }
            return outLists;
        }

        #region Alernative Subdivide
        // This Function will SubDivide based on single road segments
        public List<List<CiDyNode>> SubdivideLots2(List<CiDyNode> blockRegion, float lotWidth, float lotDepth)
        {
            for (int i = 0; i < blockRegion.Count; i++)
            {
                CiDyNode curNode = blockRegion[i];
                if (i == blockRegion.Count - 1)
                {
                    curNode.succNode = blockRegion[0];
                }
                else
                {
                    curNode.succNode = blockRegion[i + 1];
                }
                // First to keep this simple just test everytthing as having road access
                curNode.roadAccess = true;
            }

            bool first = true;

            // Clamp the deviance
            lotDeviance = Mathf.Clamp(lotDeviance, 0.1f, 0.9f);



            // Push all the new regions onto a queue
            // Find the longest edge, and split the region at a lot sized position along it
            // Regions with road access go back into the queue, the others are dropped
            List<List<CiDyNode>> allRegions = new List<List<CiDyNode>>();
            allRegions.Add(blockRegion);
            List<CiDyNode> currentRegion = new List<CiDyNode>();
            List<List<CiDyNode>> finalRegions = new List<List<CiDyNode>>();
            float width = 0f;
            while (allRegions.Count > 0)
            {
                currentRegion = allRegions[0];
                CiDyNode longestEdge = GetLongestRoad2(currentRegion);

                if (longestEdge.edgeLength <= lotWidth)
                {
                    if (first == true)
                    {
                        // Only on the first pass: when the longest road front is already shorter
                        // than the lot width, the width is lowered to just under that front. A 40
                        // long front with a 50 lot width becomes 39.9, so the block is still split
                        // at least once.
                        lotWidth = longestEdge.edgeLength - 0.1f;
                    }
                }
                if (first == true)
                {
                    first = false;
                }

                if (longestEdge.edgeLength <= lotWidth)
                {
                    longestEdge = GetLongestNonRoad2(currentRegion);
                    if (longestEdge.edgeLength <= lotDepth)
                    {
                        finalRegions.Add(currentRegion);
                        allRegions.RemoveAt(0);

                        continue;
                    }
                    width = lotDepth;
                }
                else
                {
                    width = lotWidth;
                }
                Vector3 p1 = CalcSplitPoint2(longestEdge, width, lotDeviance);
                Vector3 p2 = p1 + longestEdge.perpendicular;
                List<List<CiDyNode>> newRegions = SplitRegion2(currentRegion, p1, p2);
                allRegions.RemoveAt(0);
                for (int i = 0; i < newRegions.Count; i++)
                {
                    List<CiDyNode> tmpRegion = newRegions[i];
                    if (HasRoadAccess(tmpRegion))
                    {
                        allRegions.Add(tmpRegion);
                    }
                    else
                    {
                        DeleteRegion(tmpRegion);
                    }
                }
            }
            return finalRegions;
        }

        public List<List<CiDyNode>> SubdivideLots2(List<CiDyNode> blockRegion, float lotWidth, float lotDepth, ref List<List<CiDyNode>> greenSpace)
        {
            for (int i = 0; i < blockRegion.Count; i++)
            {
                CiDyNode curNode = blockRegion[i];
                if (i == blockRegion.Count - 1)
                {
                    curNode.succNode = blockRegion[0];
                }
                else
                {
                    curNode.succNode = blockRegion[i + 1];
                }
                // First to keep this simple just test everytthing as having road access
                curNode.roadAccess = true;
            }

            bool first = true;

            // Clamp the deviance
            lotDeviance = Mathf.Clamp(lotDeviance, 0.1f, 0.9f);



            // Push all the new regions onto a queue
            // Find the longest edge, and split the region at a lot sized position along it
            // Regions with road access go back into the queue, the others become green space
            List<List<CiDyNode>> allRegions = new List<List<CiDyNode>>();

            allRegions.Add(blockRegion);
            List<CiDyNode> currentRegion = new List<CiDyNode>();
            List<List<CiDyNode>> finalRegions = new List<List<CiDyNode>>();
            greenSpace = new List<List<CiDyNode>>(0);
            float width = 0f;
            while (allRegions.Count > 0)
            {
                currentRegion = allRegions[0];
                CiDyNode longestEdge = GetLongestRoad2(currentRegion);

                if (longestEdge.edgeLength <= lotWidth)
                {
                    if (first == true)
                    {
                        lotWidth = longestEdge.edgeLength - 0.1f;
                    }
                }
                if (first == true)
                {
                    first = false;
                }

                if (longestEdge.edgeLength <= lotWidth)
                {
                    longestEdge = GetLongestNonRoad2(currentRegion);
                    if (longestEdge.edgeLength <= lotDepth)
                    {
                        finalRegions.Add(currentRegion);
                        allRegions.RemoveAt(0);

                        continue;
                    }
                    width = lotDepth;
                }
                else
                {
                    width = lotWidth;
                }
                Vector3 p1 = CalcSplitPoint2(longestEdge, width, lotDeviance);
                Vector3 p2 = p1 + longestEdge.perpendicular;
                List<List<CiDyNode>> newRegions = SplitRegion2(currentRegion, p1, p2);
                allRegions.RemoveAt(0);
                for (int i = 0; i < newRegions.Count; i++)
                {
                    List<CiDyNode> tmpRegion = newRegions[i];
                    if (HasRoadAccess(tmpRegion))
                    {
                        allRegions.Add(tmpRegion);
                    }
                    else
                    {
                        greenSpace.Add(tmpRegion);
                    }
                }
            }
            return finalRegions;
        }

        // This function is going to find the longest segment of road in this cycle
        // Save it as a point
        private CiDyNode GetLongestRoad2(List<CiDyNode> region)
        {
            CiDyNode longestEdge = null;
            float longestDist = 0f;
            for (int i = 0; i < region.Count; i++)
            {
                CiDyNode curNode = region[i];
                if (curNode.roadAccess)
                {
                    float currentDist = Vector3.Distance(curNode.position, curNode.succNode.position);
                    if (currentDist > longestDist)
                    {
                        longestEdge = curNode;
                        longestDist = currentDist;
                        // longest edge is now a node point that saves a specific span of road
                        curNode.edgeLength = Mathf.Round(currentDist * 100f) / 100f;
                    }
                }
            }

            return longestEdge;
        }

        // This function is going to find a longest segment of non road in a cycle
        private CiDyNode GetLongestNonRoad2(List<CiDyNode> region)
        {
            CiDyNode longestEdge = null;
            float longestDist = 0f;
            for (int i = 0; i < region.Count; i++)
            {
                CiDyNode curNode = region[i];
                if (!curNode.roadAccess)
                {
                    float currentDist = Vector3.Distance(curNode.position, curNode.succNode.position);
                    if (currentDist > longestDist)
                    {
                        longestEdge = curNode;
                        longestDist = currentDist;
                        // longest edge is now a node point that saves a specific span of road
                        curNode.edgeLength = Mathf.Round(currentDist * 100f) / 100f;
                    }
                }
            }

            // Falls back to the longest road side when every side has road access.
            if (longestEdge == null)
            {
                longestEdge = GetLongestRoad2(region);
            }
            return longestEdge;
        }

        // This function is going to calculate where to split the longestEdge
        private Vector3 CalcSplitPoint2(CiDyNode longestEdge, float splitSize, float lotDeviance)
        {
            // Normalize the length of the longestEdge by the splitsize
            float numberOfLots = Mathf.Round(longestEdge.edgeLength / splitSize);
            float lotSize = 1f / numberOfLots;
            // halfway depends on numberOfLots is odd or even
            // Round up to the closest whole number then mod out and divide by 2
            float halfWay = Mathf.Round(numberOfLots / 2f) * lotSize;

            // Draw a line based on length
            Vector3 dirVector3 = longestEdge.succNode.position - longestEdge.position;
            longestEdge.perpendicular = Vector3.Cross(Vector3.up, dirVector3);
            return longestEdge.position + (dirVector3 * (halfWay + (lotDeviance * lotSize)));
        }

        /// <summary>
        /// Same split as SplitRegion, but crossovers are not marked as corners, since this variant
        /// works side by side.
        /// </summary>
        private List<List<CiDyNode>> SplitRegion2(List<CiDyNode> region, Vector3 p1, Vector3 p2)
        {
            List<CiDyNode> crossOvers = new List<CiDyNode>();
            Vector3 line = p2 - p1;
            float lineMag = line.sqrMagnitude;
            for (int i = 0; i < region.Count; i += 2)
            {
                CiDyNode curNode = region[i];
                CiDyNode curNode2 = curNode.succNode;
                float s = ((p1.x - p2.x) * (curNode.position.z - p1.z) - (p1.z - p2.z) * (curNode.position.x - p1.x)) / lineMag;
                s = Mathf.Round(s * 100f) / 100f;
                curNode.s = s;
                s = ((p1.x - p2.x) * (curNode2.position.z - p1.z) - (p1.z - p2.z) * (curNode2.position.x - p1.x)) / lineMag;
                s = Mathf.Round(s * 100f) / 100f;
                curNode2.s = s;
            }

            for (int i = 0; i < region.Count; i++)
            {
                CiDyNode curNode = region[i];
                CiDyNode succNode = curNode.succNode;
                if ((curNode.s > 0 && succNode.s <= 0) || (curNode.s <= 0 && succNode.s > 0))
                {
                    Vector3 dir = succNode.position - curNode.position;
                    float denom = line.x * dir.z - line.z * dir.x;
                    Vector3 point = p1 - curNode.position;
                    float t = (point.z * line.x - point.x * line.z) / denom;
                    float r = (point.z * dir.x - point.x * dir.z) / denom;
                    CiDyNode tmpParent;
                    if (curNode.s == 0)
                    {
                        tmpParent = curNode;
                    }
                    else if (succNode.s == 0)
                    {
                        tmpParent = succNode;
                    }
                    else
                    {
                        tmpParent = NewNode("V" + nodeCount2, curNode.position + t * dir, nodeCount2);
                        tmpParent.name = "V" + nodeCount2;
                        curNode.succNode = tmpParent;
                        tmpParent.succNode = succNode;
                        region.Insert(i, tmpParent);
                        i++;
                    }

                    // By default the fwdNode will already be labeled with roadAccess, here we need to set it correctly
                    tmpParent.r = r;
                    tmpParent.roadAccess = curNode.roadAccess;
                    crossOvers.Add(tmpParent);

                }

            }

            // At this point we can sort the list of crossOvers based on R score
            // Sort them with r value to distinguish top and bottom
            crossOvers = crossOvers.OrderBy(x => x.r).ToList();


            // Now we need to preserve and divide the sides of the region
            for (int i = 0; i < region.Count; i++)
            {
                CiDyNode curNode = region[i];
                CiDyNode fwdNode = curNode.succNode;
                curNode.s = 0f;
                fwdNode.s = 0f;
            }

            // Now go through the crossOvers and cut them in half
            for (int i = 0; i < crossOvers.Count; i += 2)
            {
                CiDyNode laggerNode = crossOvers[i];
                CiDyNode fwdNode = crossOvers[i + 1];
                // Now Save the successor nodes into memory
                CiDyNode ogLaggerNext = NewNode("V" + nodeCount2, laggerNode.position, nodeCount2);
                ogLaggerNext.name = "V" + nodeCount2;
                ogLaggerNext.succNode = laggerNode.succNode;
                ogLaggerNext.roadAccess = laggerNode.roadAccess;

                CiDyNode ogFwdNext = NewNode("V" + nodeCount2, fwdNode.position, nodeCount2);
                ogFwdNext.name = "V" + nodeCount2;
                ogFwdNext.succNode = fwdNode.succNode;
                ogFwdNext.roadAccess = fwdNode.roadAccess;

                laggerNode.succNode = ogFwdNext;
                laggerNode.roadAccess = false;
                fwdNode.succNode = ogLaggerNext;
                fwdNode.roadAccess = false;
            }

            List<List<CiDyNode>> outLists = new List<List<CiDyNode>>();
            foreach (CiDyNode curNode in crossOvers)
            {
                // Create a tmp list to return at the end
                List<CiDyNode> tmpList = new List<CiDyNode>();
                CiDyNode tmpNode = curNode;
                bool negDone = false;
                do
                {
                    // Test to see if this node was already visited
                    if (tmpNode.s > 0)
                    {
                        negDone = true;
                        break;
                    }
                    // We are going down the successor
                    tmpNode.s = 1;
                    tmpNode = tmpNode.succNode;
                    tmpList.Add(tmpNode);
                } while (tmpNode != curNode);
                if (!negDone)
                {
                    outLists.Add(tmpList);
                }
            }
            return outLists;
        }

        // This region will be checked. If it has road access then it will be returned to the pool
        private bool HasRoadAccess(List<CiDyNode> region)
        {
            for (int i = 0; i < region.Count; i++)
            {
                if (region[i].roadAccess)
                {
                    return true;
                }
            }
            return false;
        }

        // This function is going to take in a bad region and clear it
        private void DeleteRegion(List<CiDyNode> badRegion)
        {
            badRegion.Clear();
        }
        #endregion
        #endregion

        #region Cell Framework
        // This fucntion is going to loop through the cycle polls nodes and call for update
        // The node update will in turn call for an update on all lots in that node's cell

        public void ClearGraph()
        {
            if (masterGraph.Count > 0)
            {
                // The increment pair leaves i at 0 on every pass. Each pass destroys whatever node
                // is first, and DestroyMasterNode removes that node from masterGraph, so the loop
                // runs until the list is empty.
                for (int i = 0; i < masterGraph.Count; i--, i++)
                {
                    DestroyMasterNode(masterGraph[i]);
                }
                masterGraph.Clear();
                nodeCount = 0;
                nodeCount2 = 0;
            }
            if (cells.Count > 0)
            {
                ClearCells();
            }
            if (roads.Count > 0)
            {
                for (int i = 0; i < roads.Count; i++)
                {
                    DestroyImmediate(roads[i]);
                }
                roads.Clear();
            }
            if (graphEdges.Count > 0)
            {
                graphEdges.Clear();
            }
        }

        public void ClearCells()
        {
            for (int i = 0; i < cells.Count; i++)
            {
                DestroyImmediate(cells[i].holder);
            }
            cells.Clear();
            runtimeCycles.Clear();
            cycles.Clear();
        }

        public void UpdateNodesCell(CiDyNode movedNode)
        {
            string nodeName = movedNode.name;
            // First loop through cells and find ones containing the node
            // Then update the whole cell
            if (cells.Count > 0)
            {
                for (int i = 0; i < cells.Count; i++)
                {
                    List<CiDyNode> test = cells[i].cycleNodes;
                    for (int j = 0; j < test.Count; j++)
                    {
                        if (nodeName == test[j].name)
                        {
                            cells[i].UpdateCell();
                            break;
                        }
                    }
                }
            }
        }

        public void UpdateRoadCell(CiDyRoad movedRoad)
        {
            string nodeAName = movedRoad.nodeA.name;
            string nodeBName = movedRoad.nodeB.name;
            // First loop through cells and find ones containing the node
            // Then update the whole cell
            if (cells.Count > 0)
            {
                for (int i = 0; i < cells.Count; i++)
                {
                    List<CiDyNode> test = cells[i].cycleNodes;
                    for (int j = 0; j < test.Count; j++)
                    {
                        if (test[j].name == nodeAName || test[j].name == nodeBName)
                        {
                            cells[i].UpdateCell();
                            break;
                        }
                    }
                }
            }
        }

        public void RegenerateCells()
        {
            for (int i = 0; i < cells.Count; i++)
            {
                cells[i].UpdateCell();
            }
        }

        // This function is going to take the newly formed cycle list and save it in the runtimelist
        // Findcycles took care of the saving master cycle list
        public void UpdateCells(List<List<CiDyNode>> cyclesList)
        {
            // The copied list holds the same cycle lists as cyclesList, so IndexOf in CreateCells
            // finds a cycle by reference in runtimeCycles.
            runtimeCycles = new List<List<CiDyNode>>(cyclesList);
            // Check to see if we have any cells
            if (cells.Count > 0)
            {
                // Remove the cells whose cycle no longer exists
                for (int i = 0; i < cells.Count; i++)
                {
                    List<CiDyNode> tmpCycle = cells[i].cycleNodes;
                    // DuplicateCell removes a matching cycle from cyclesList, so only cycles
                    // without a cell are left for CreateCells.
                    if (!DuplicateCell(tmpCycle, ref cyclesList))
                    {
                        DestroyImmediate(cells[i].holder);
                        cells.RemoveAt(i);
                        // Steps back after RemoveAt so the cell that moved into this slot is not
                        // skipped.
                        i--;
                    }
                }
                if (cyclesList.Count > 0)
                {
                    CreateCells(cyclesList);
                }
            }
            else
            {
                CreateCells(cyclesList);
            }
        }

        // Checks if the given node is part of the cell's cycle
        public bool IsBoundaryNode(CiDyCell curCell, CiDyNode curNode)
        {
            List<CiDyNode> tmpBndry = curCell.cycleNodes;
            for (int j = 0; j < tmpBndry.Count; j++)
            {
                if (curNode.name == tmpBndry[j].name)
                {
                    return true;
                }
            }
            return false;
        }

        private void CreateCells(List<List<CiDyNode>> cyclesList)
        {
            for (int i = 0; i < cyclesList.Count; i++)
            {
                GameObject holder = new GameObject("Tmp");
                holder.layer = LayerMask.NameToLayer(cellTag);
                holder.tag = cellTag;
                holder.transform.parent = cellsHolder.transform;
                CiDyCell tmpCell = holder.AddComponent<CiDyCell>();
                tmpCell.buildingType = (CiDyCell.BuildingType)buildingType;
                tmpCell.holder = holder;
                tmpCell.SetGraph(this);
                int indexRT = runtimeCycles.IndexOf(cyclesList[i]);
                tmpCell.UpdateCellCycle(indexRT);
                cells.Add(tmpCell);
            }
        }

        private bool DuplicateCell(List<CiDyNode> newCycle)
        {
            if (cells.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < cells.Count; i++)
            {
                List<CiDyNode> curCycle = cells[i].cycleNodes;
                // Check for size first.
                // Then measure against the first two nodes only.
                if (curCycle.Count == newCycle.Count)
                {
                    for (int j = 0; j < curCycle.Count; j++)
                    {
                        CiDyNode curNode = curCycle[j];
                        if (curNode.name == newCycle[0].name)
                        {
                            CiDyNode nxtNode;
                            if (j < curCycle.Count - 1)
                            {
                                nxtNode = curCycle[j + 1];
                            }
                            else
                            {
                                nxtNode = curCycle[0];
                            }
                            if (nxtNode != null)
                            {
                                // Second and final check
                                if (nxtNode.name == newCycle[1].name)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    continue;
                }
            }
            return false;
        }

        /// <summary>
        /// Two cycles match when they have the same length and the same node names in the same
        /// order, starting from newCell[0] and wrapping around. The match is removed from curList.
        /// </summary>
        private bool DuplicateCell(List<CiDyNode> newCell, ref List<List<CiDyNode>> curList)
        {
            for (int i = 0; i < curList.Count; i++)
            {
                List<CiDyNode> curCycle = curList[i];
                if (curCycle.Count == newCell.Count)
                {
                    int curIndex = 0;
                    for (int j = 0; j < curCycle.Count; j++)
                    {
                        bool ceaseNow = false;
                        // if we find the newCell[0] in the curCycle then we are now checking down the cycle
                        if (!ceaseNow && curCycle[j].name == newCell[0].name)
                        {
                            ceaseNow = true;
                            // Start with where we left off
                            curIndex = j;
                            // Now look through the new cycle to see if the list is the same
                            for (int k = 0; k < newCell.Count; k++)
                            {
                                if (newCell[k].name != curCycle[curIndex].name)
                                {
                                    // Move on to the next node inside the original cycle
                                    break;
                                }
                                if (k == newCell.Count - 1)
                                {
                                    curList.RemoveAt(i);
                                    return true;
                                }

                                // Advance the search on both
                                // Wrap around if we have to
                                if (curIndex < curCycle.Count - 1)
                                {
                                    curIndex++;
                                }
                                else
                                {
                                    curIndex = 0;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        #region Road Framework

        // This function goes through the roads and checks their lane types
        private void BuildTrafficData()
        {
            for (int i = 0; i < roads.Count; i++)
            {
                CiDyRoad road = roads[i].GetComponent<CiDyRoad>();
                CiDyRoad.LaneType laneType = road.laneType;
                switch (laneType)
                {
                    case CiDyRoad.LaneType.OneLane:
                        // Need a major seperator
                        break;
                    case CiDyRoad.LaneType.TwoLane:
                        // Need a major seperator
                        break;
                    case CiDyRoad.LaneType.FourLane:
                        // Not sperator but need to plot sideWalks and determine signal locations
                        break;
                    case CiDyRoad.LaneType.SixLane:
                        // Not sperator but need to plot sideWalks and determine signal locations
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion
    }
