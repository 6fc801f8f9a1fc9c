using UnityEngine;
using System.Collections.Generic;
using System.Linq;


    ///<summary>
    ///A node of the road graph: an intersection, a road end, or a lot corner with no world object.
    ///</summary>
    public class CiDyNode : ScriptableObject
    {
        public Vector3 position;
        // The nodes joined to this one by a road
        public List<CiDyNode> adjacentNodes = new List<CiDyNode>(0);

        // Working values of the cycle and lot algorithms
        public CiDyNode succNode;
        public float Angle;
        public bool roadAccess;
        public bool isCorner;
        public float edgeLength;
        public Vector3 perpendicular;
        public float s;
        public float r;

        // The world representation
        public GameObject nodeObject;
        public Transform graphicTransform;
        // Holds the intersection surface, vertices relative to the node's position
        public MeshFilter mFilter;

        ///<summary>
        ///Sets up a node with its world object, which gets the intersection mesh
        ///</summary>
        public void Init(string newName, Vector3 newPosition, CiDyGraph graph, int count, GameObject worldRep)
        {
            Init(newName, newPosition, graph, count);
            nodeObject = worldRep;
            graphicTransform = worldRep.transform;
            mFilter = worldRep.GetComponent<MeshFilter>();
            if (mFilter == null)
            {
                mFilter = worldRep.AddComponent<MeshFilter>();
            }
            mFilter.sharedMesh = new Mesh();
        }

        ///<summary>
        ///Sets up a node with no world object
        ///</summary>
        public void Init(string newName, Vector3 newPosition, CiDyGraph graph, int count)
        {
            name = newName;
            position = newPosition;
        }

        public void AddNode(CiDyNode newNode)
        {
            if (!adjacentNodes.Contains(newNode))
            {
                adjacentNodes.Add(newNode);
            }
        }

        public void RemoveNode(CiDyNode oldNode)
        {
            adjacentNodes.Remove(oldNode);
        }

        // Moves the node and its world object
        public void MoveNode(Vector3 newPos)
        {
            position = newPos;
            nodeObject.transform.position = newPos;
        }

        ///<summary>
        ///Builds the intersection surface from the directions of the node's roads: for each road, in
        ///order around the node, the two corners where a road of this width meets the node.
        ///A single road end gets a square.
        ///</summary>
        public void UpdateIntersection(float roadWidth)
        {
            float half = roadWidth / 2f;
            List<Vector3> dirs = adjacentNodes.Select(x => new Vector3(x.position.x - position.x, 0f, x.position.z - position.z).normalized)
                .OrderBy(x => System.Math.Atan2(x.z, x.x)).ToList();
            if (dirs.Count == 1)
            {
                dirs.Add(-dirs[0]);
            }
            List<Vector3> vertices = new List<Vector3>();
            for (int i = 0; i < dirs.Count; i++)
            {
                Vector3 right = Vector3.Cross(Vector3.up, dirs[i]);
                vertices.Add((dirs[i] + right) * half);
                vertices.Add((dirs[i] - right) * half);
            }
            Mesh mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mFilter.sharedMesh = mesh;
        }

        public void UpdateGraphicScale(float scale)
        {
            graphicTransform.localScale = new Vector3(scale, scale, scale);
        }

        public void DisableGraphic()
        {
            graphicTransform.gameObject.SetActive(false);
        }

        public void EnableGraphic()
        {
            graphicTransform.gameObject.SetActive(true);
        }

        // Destroys the world object and the node itself
        public void DestroyNode()
        {
            if (nodeObject != null)
            {
                DestroyImmediate(nodeObject);
            }
            DestroyImmediate(this);
        }
    }
