using UnityEngine;


    ///<summary>
    ///The designer tool that edits the graph. It shows the terrain blend progress, 0 to 100.
    ///</summary>
    public class CiDyDesigner : MonoBehaviour
    {
        public float blendProgress;
    }
