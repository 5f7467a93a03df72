/*
 * When the object is selected in the editor, draws an arrow gizmo pointing along its local +Z;
 * m_Speed does not affect the drawing.
 */
using UnityEngine;

public class Wind : MonoBehaviour {

    [MinValue(0)]
    public float m_Speed = 1;



    //画出风大小可视化
    void OnDrawGizmosSelected()
    {
        Vector3[] vecs = new Vector3[] {
            new Vector3(0, 0, 1.5f),
            new Vector3(1, 0, 0.5f),
            new Vector3(0.5f, 0, 0.5f),
            new Vector3( 0.5f, 0, -1),
            new Vector3(-0.5f, 0, -1),
            new Vector3(-0.5f, 0, 0.5f),
            new Vector3(-1, 0, 0.5f),
            new Vector3(0, 0, 1.5f)

        };

        // Drawing in local space makes the arrow follow the object's position, rotation and scale.
        Gizmos.matrix = transform.localToWorldMatrix;
        int length = vecs.Length;

        for (int i = 0; i < length; ++i)
        {
            Gizmos.DrawLine(vecs[i], vecs[(i + 1) % length]);
        }

        // The outline is drawn again, turned 90° about Z, so the arrow appears as two crossed
        // shapes.
        Gizmos.matrix *= Matrix4x4.TRS (Vector3.zero, Quaternion.Euler (0, 0, 90), Vector3.one);
   
        for (int i = 0; i < length; ++i)
        {
            Gizmos.DrawLine(vecs[i], vecs[(i + 1) % length]);
        }
    }

}
