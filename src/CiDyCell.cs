using UnityEngine;
using System.Collections.Generic;
using System.Linq;


    ///<summary>
    ///One city block: the cycle of roads around it, a sidewalk along each side with a corner walk at
    ///its end, and the block inside the sidewalks cut into lots that get buildings.
    ///</summary>
    public class CiDyCell : MonoBehaviour
    {
        public enum BuildingType { Downtown, Industrial, Residential }
        public BuildingType buildingType;
        public GameObject holder;

        // The graph's nodes around the block, in order
        public List<CiDyNode> cycleNodes = new List<CiDyNode>(0);
        public List<CiDyLot> cidyLots = new List<CiDyLot>(0);
        // Sidewalk j runs along the side from cycle node j to the next; its child "CornerWalk" + j
        // covers the corner at that next node
        public GameObject[] sideWalkHolders = new GameObject[0];
        public float sideWalkWidth = 4f;
        public float lotWidth = 30f;
        public float lotDepth = 30f;

        private CiDyGraph graph;
        private List<GameObject> buildings = new List<GameObject>(0);

        public void SetGraph(CiDyGraph newGraph)
        {
            graph = newGraph;
        }

        ///<summary>
        ///Takes the cycle at the index from the graph and builds the cell on it
        ///</summary>
        public void UpdateCellCycle(int index)
        {
            List<List<CiDyNode>> filaments = new List<List<CiDyNode>>();
            cycleNodes = graph.ReturnCell(index, ref filaments);
            UpdateCell();
        }

        ///<summary>
        ///Rebuilds the sidewalks, lots and buildings from the current positions of the cycle nodes,
        ///removing what the last build made
        ///</summary>
        public void UpdateCell()
        {
            ClearCell();
            int count = cycleNodes.Count;
            List<Vector3> points = cycleNodes.Select(x => x.position).ToList();
            transform.position = CiDyUtils.FindCentroid(points, true);
            // The inside lies left of each side when the cycle runs counter-clockwise seen from above
            float area = 0f;
            for (int i = 0; i < count; i++)
            {
                Vector3 nxt = points[(i + 1) % count];
                area += points[i].x * nxt.z - nxt.x * points[i].z;
            }
            Vector3[] inward = new Vector3[count];
            float[] halfWidth = new float[count];
            for (int i = 0; i < count; i++)
            {
                inward[i] = Vector3.Cross(points[(i + 1) % count] - points[i], Vector3.up).normalized * Mathf.Sign(area);
                CiDyEdge edge = new CiDyEdge(cycleNodes[i], cycleNodes[(i + 1) % count]);
                halfWidth[i] = graph.roads.Find(x => x.name == edge.name).GetComponent<CiDyRoad>().width / 2f;
            }
            // The corners at each node: where the road edges meet, and where the inner sides of the
            // sidewalks meet
            Vector3[] outer = new Vector3[count];
            Vector3[] inner = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                outer[i] = Corner(points, inward, halfWidth, i, 0f);
                inner[i] = Corner(points, inward, halfWidth, i, sideWalkWidth);
            }
            Vector3 center = transform.position;
            sideWalkHolders = new GameObject[count];
            for (int j = 0; j < count; j++)
            {
                int nxt = (j + 1) % count;
                Vector3 startFoot = inner[j] - inward[j] * sideWalkWidth;
                Vector3 endFoot = inner[nxt] - inward[j] * sideWalkWidth;
                sideWalkHolders[j] = NewWalk("SideWalk" + j, holder.transform, new Vector3[] { startFoot - center, inner[j] - center, endFoot - center, inner[nxt] - center });
                Vector3 nextFoot = inner[nxt] - inward[nxt] * sideWalkWidth;
                NewWalk("CornerWalk" + j, sideWalkHolders[j].transform, new Vector3[] { outer[nxt] - center, endFoot - center, inner[nxt] - center, nextFoot - center });
            }
            BuildLots(inner);
        }

        // Cuts the block inside the sidewalks into lots and puts a building on each, when the cell
        // type has any
        private void BuildLots(Vector3[] blockCorners)
        {
            List<CiDyNode> region = new List<CiDyNode>();
            for (int i = 0; i < blockCorners.Length; i++)
            {
                CiDyNode corner = graph.NewNode("V" + graph.nodeCount2, blockCorners[i], graph.nodeCount2);
                corner.isCorner = true;
                region.Add(corner);
            }
            GameObject[] prefabs = graph.residentialPrefabs;
            if (buildingType == BuildingType.Downtown)
            {
                prefabs = graph.downtownPrefabs;
            }
            else if (buildingType == BuildingType.Industrial)
            {
                prefabs = graph.industrialPrefabs;
            }
            List<List<CiDyNode>> lots = graph.SubdivideLots(region, lotWidth, lotDepth);
            for (int i = 0; i < lots.Count; i++)
            {
                CiDyLot lot = new CiDyLot();
                lot.lotPrint = lots[i].Select(x => x.position).ToList();
                if (prefabs.Length > 0)
                {
                    GameObject building = Instantiate(prefabs[i % prefabs.Length], CiDyUtils.FindCentroid(lot.lotPrint, true), Quaternion.identity);
                    building.transform.parent = holder.transform;
                    buildings.Add(building);
                    lot.empty = false;
                }
                cidyLots.Add(lot);
            }
        }

        // The point at node i where the two sides that meet there, each moved inward by its road's
        // half width plus extra, cross. Sides in one line meet at the moved node.
        private Vector3 Corner(List<Vector3> points, Vector3[] inward, float[] halfWidth, int i, float extra)
        {
            int prv = (i + points.Count - 1) % points.Count;
            Vector3 a = points[i] + inward[prv] * (halfWidth[prv] + extra);
            Vector3 b = points[i] + inward[i] * (halfWidth[i] + extra);
            Vector3 dirA = (points[i] - points[prv]).normalized * 1000f;
            Vector3 dirB = (points[(i + 1) % points.Count] - points[i]).normalized * 1000f;
            Vector3 corner = b;
            CiDyUtils.LineIntersection(a - dirA, a + dirA, b - dirB, b + dirB, ref corner);
            corner.y = points[i].y;
            return corner;
        }

        // A walk object under the parent with a mesh, vertices relative to the cell
        private GameObject NewWalk(string walkName, Transform parent, Vector3[] vertices)
        {
            GameObject walk = new GameObject(walkName);
            walk.transform.parent = parent;
            walk.transform.position = transform.position;
            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            walk.AddComponent<MeshFilter>().sharedMesh = mesh;
            return walk;
        }

        // Removes what the last build made
        private void ClearCell()
        {
            for (int i = 0; i < sideWalkHolders.Length; i++)
            {
                DestroyImmediate(sideWalkHolders[i]);
            }
            for (int i = 0; i < buildings.Count; i++)
            {
                DestroyImmediate(buildings[i]);
            }
            sideWalkHolders = new GameObject[0];
            buildings.Clear();
            cidyLots.Clear();
        }

        public void DisableGraphic()
        {
            SetGraphicsActive(false);
        }

        public void EnableGraphic()
        {
            SetGraphicsActive(true);
        }

        private void SetGraphicsActive(bool active)
        {
            for (int i = 0; i < sideWalkHolders.Length; i++)
            {
                sideWalkHolders[i].SetActive(active);
            }
            for (int i = 0; i < buildings.Count; i++)
            {
                buildings[i].SetActive(active);
            }
        }
    }
