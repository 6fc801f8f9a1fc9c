using UnityEngine;


    ///<summary>
    ///A terrain sample point, marked when it lies inside the footprint being blended
    ///</summary>
    public class CiDyVector3
    {
        public Vector3 pos;
        public bool insidePoly;

        public CiDyVector3(Vector3 newPos)
        {
            pos = newPos;
        }
    }
