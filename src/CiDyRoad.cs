using UnityEngine;
using System.Collections.Generic;


    ///<summary>
    ///A road between two nodes: its centre line through the knots laid on the terrain, and its mesh
    ///</summary>
    public class CiDyRoad : MonoBehaviour
    {
        public enum LaneType { OneLane, TwoLane, FourLane, SixLane }
        public LaneType laneType;

        public float width;
        public CiDyNode nodeA;
        public CiDyNode nodeB;

        private int segmentLength;
        private int flattenAmount;
        private CiDyGraph graph;
        private MeshFilter mFilter;

        ///<summary>
        ///Sets up the road and builds it along the knots
        ///</summary>
        public void InitilizeRoad(List<Vector3> knots, float roadWidth, int roadSegmentLength, int flatten, CiDyNode newNodeA, CiDyNode newNodeB, GameObject holder, CiDyGraph newGraph)
        {
            width = roadWidth;
            segmentLength = roadSegmentLength;
            flattenAmount = flatten;
            nodeA = newNodeA;
            nodeB = newNodeB;
            graph = newGraph;
            mFilter = holder.AddComponent<MeshFilter>();
            ReplotRoad(knots);
            UpdateRoadNodes();
        }

        ///<summary>
        ///Plots the centre line through the knots in steps of segmentLength, lays it on the terrain,
        ///smooths its heights and builds the mesh
        ///</summary>
        public void ReplotRoad(List<Vector3> knots)
        {
            List<Vector3> path = new List<Vector3>();
            for (int i = 0; i < knots.Count - 1; i++)
            {
                int steps = Mathf.FloorToInt(Vector3.Distance(knots[i], knots[i + 1]) / segmentLength) + 1;
                for (int j = 0; j < steps; j++)
                {
                    path.Add(knots[i] + (knots[i + 1] - knots[i]) * ((float)j / steps));
                }
            }
            path.Add(knots[knots.Count - 1]);
            graph.ContourPathToTerrain(ref path);
            // Each pass sets every inner height to the mean of it and its neighbours
            for (int f = 0; f < flattenAmount; f++)
            {
                for (int i = 1; i < path.Count - 1; i++)
                {
                    Vector3 point = path[i];
                    point.y = (path[i - 1].y + point.y + path[i + 1].y) / 3f;
                    path[i] = point;
                }
            }
            BuildMesh(path);
        }

        // World-space vertices in pairs across the road, left then right, along the centre line
        private void BuildMesh(List<Vector3> roadPoints)
        {
            Vector3[] vertices = new Vector3[roadPoints.Count * 2];
            for (int i = 0; i < roadPoints.Count; i++)
            {
                Vector3 fwd = roadPoints[System.Math.Min(i + 1, roadPoints.Count - 1)] - roadPoints[System.Math.Max(i - 1, 0)];
                fwd.y = 0f;
                Vector3 right = Vector3.Cross(Vector3.up, fwd).normalized * (width / 2f);
                vertices[i * 2] = roadPoints[i] - right;
                vertices[i * 2 + 1] = roadPoints[i] + right;
            }
            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mFilter.sharedMesh = mesh;
        }

        ///<summary>
        ///Rebuilds the intersection surfaces of both end nodes from their roads
        ///</summary>
        public void UpdateRoadNodes()
        {
            nodeA.UpdateIntersection(width);
            nodeB.UpdateIntersection(width);
        }
    }
