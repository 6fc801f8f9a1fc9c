using UnityEngine;
using System.Collections.Generic;


    ///<summary>
    ///Geometry helpers of the graph. All of them work on the ground plane (x, z).
    ///</summary>
    public static class CiDyUtils
    {
        ///<summary>
        ///Tests if the segment a1 a2 crosses the segment b1 b2, and where
        ///</summary>
        ///<param name="point">The crossing, at the height of segment a</param>
        public static bool LineIntersection(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, ref Vector3 point)
        {
            Vector3 da = a2 - a1;
            Vector3 db = b2 - b1;
            float denom = da.x * db.z - da.z * db.x;
            // Parallel segments never cross
            if (denom == 0f)
            {
                return false;
            }
            float t = ((b1.x - a1.x) * db.z - (b1.z - a1.z) * db.x) / denom;
            float u = ((b1.x - a1.x) * da.z - (b1.z - a1.z) * da.x) / denom;
            if (t < 0f || t > 1f || u < 0f || u > 1f)
            {
                return false;
            }
            point = a1 + da * t;
            return true;
        }

        ///<summary>
        ///The mean of the points, at height 0 unless withHeight asks for their mean height
        ///</summary>
        public static Vector3 FindCentroid(List<Vector3> points, bool withHeight = false)
        {
            Vector3 sum = Vector3.zero;
            for (int i = 0; i < points.Count; i++)
            {
                sum += points[i];
            }
            Vector3 centroid = sum / points.Count;
            if (!withHeight)
            {
                centroid.y = 0f;
            }
            return centroid;
        }

        ///<summary>
        ///Tests if the point lies inside the closed polygon, counting the sides a ray along x crosses
        ///</summary>
        public static bool PointInsidePolygon(List<Vector3> poly, Vector3 point)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                if ((poly[i].z > point.z) != (poly[j].z > point.z)
                    && point.x < (poly[j].x - poly[i].x) * (point.z - poly[i].z) / (poly[j].z - poly[i].z) + poly[i].x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        ///<summary>
        ///Tests the segment p1 p2 against each side of the closed polygon
        ///</summary>
        ///<param name="point">The crossing nearest to p1</param>
        public static bool IntersectsList(Vector3 p1, Vector3 p2, List<Vector3> poly, ref Vector3 point)
        {
            bool found = false;
            float nearest = Mathf.Infinity;
            Vector3 crossing = Vector3.zero;
            for (int i = 0; i < poly.Count; i++)
            {
                Vector3 nxt = poly[(i + 1) % poly.Count];
                if (LineIntersection(p1, p2, poly[i], nxt, ref crossing) && Vector3.Distance(p1, crossing) < nearest)
                {
                    nearest = Vector3.Distance(p1, crossing);
                    point = crossing;
                    found = true;
                }
            }
            return found;
        }

        ///<summary>
        ///Distance from p to the line through a and b
        ///</summary>
        ///<param name="t">Where p falls along a to b: 0 at a, 1 at b</param>
        ///<param name="side">The signed distance: positive when p lies right of a to b</param>
        public static float DistanceToLine(Vector3 p, Vector3 a, Vector3 b, ref float t, ref float side)
        {
            float dx = b.x - a.x;
            float dz = b.z - a.z;
            float lenSq = dx * dx + dz * dz;
            t = ((p.x - a.x) * dx + (p.z - a.z) * dz) / lenSq;
            side = (dz * (p.x - a.x) - dx * (p.z - a.z)) / Mathf.Sqrt(lenSq);
            return Mathf.Abs(side);
        }
    }
