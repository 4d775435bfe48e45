using UnityEngine;
using System.Collections.Generic;
public class DKSpline : MonoBehaviour
{
    Transform target;
    int numpoints;
    int numsegments;
    float totaltime;
    float totallength;
    Vector3[,] nodes;
    float[] times;

    //use this for updating each frame
    int phase = -1;
    int cursegment;
    public bool completed;
    float segmenttimer;
    float minsegmentlen;

    #region Public API
    public void Init(Transform trans, List<Vector3> originalpoints, float ttime)
    {
        target = trans;
        totaltime = ttime;

        //normalize numpoints
        NormalizePath(originalpoints);

        //initialize num* variables
        numsegments = numpoints - 1;
        times = new float[numsegments];

        //calculate total distance of the spline so we can calculate point time sections
        for (int i = 0; i < numsegments; i++)
        {
            totallength += Vector3.Distance(nodes[i + 1, 0], nodes[i, 0]);
        }

        //calculate time sections for each node
        CalculateTimes();
    }

    public void Animate()
    {
        segmenttimer = 0;
        cursegment = 0;
        completed = false;
        phase = 0;
    }
    #endregion

#region Updating Animation
    void Update()
    {
        if (phase == 0)
        {
            segmenttimer += GameController.Instance.dt;
            // A segment ends once its time share has been used up. The time left over carries into
            // the next segment, so a long frame costs no time.
            if (segmenttimer >= times[cursegment])
            {
                cursegment++;
                if (cursegment == numsegments)
                {
                    // Snapping to the last node makes sure the path ends exactly on it, whatever
                    // the frame timing.
                    target.position = nodes[numpoints - 1, 0];
                    completed = true;
                    phase = 100; //sleeping phase
                }
                else
                {
                    //redistribute time
                    segmenttimer -= times[cursegment - 1];
                }
            }
            else
            {
                float ctrlt0, ctrlt1, ctrlt2, ctrlt3;
                // t runs from 0 to 1 over the time given to this segment.
                float t = segmenttimer / times[cursegment];
                // Cubic Hermite basis functions for the two end points and their tangents. At t =
                // 0.5 they are 0.5, 0.5, 0.125 and -0.125.
                ctrlt0 = 2 * t * t * t - 3 * t * t + 1;
                ctrlt1 = -2 * t * t * t + 3 * t * t;
                ctrlt2 = t * t * t - 2 * t * t + t;
                ctrlt3 = t * t * t - t * t;
                Vector3 pos = nodes[cursegment, 0] * ctrlt0 + nodes[cursegment + 1, 0] * ctrlt1 + nodes[cursegment, 1] * ctrlt2 + nodes[cursegment + 1, 1] * ctrlt3;
                target.position = pos;
            }
        }
    }
#endregion

#region Private Utility Functions
    void CalculateTangents()
    {
        for (int i = 0; i < numpoints; i++)
        {
            Vector3 tangent;
            if (i == 0)
            {
                tangent = 0.5f * (nodes[i + 1, 0] - nodes[i, 0]);
            }
            else if (i < numpoints - 1)
            {
                // Catmull-Rom style tangent: half the vector between the two neighbours. The end
                // points use a one-sided difference instead.
                tangent = 0.5f * (nodes[i + 1, 0] - nodes[i - 1, 0]);
            }
            else
            {
                tangent = 0.5f * (nodes[i, 0] - nodes[i - 1, 0]);
            }
            nodes[i, 1] = tangent;
        }
    }
    
    void CalculateTimes()
    {
        for (int i = 0; i < numsegments; i++)
        {
            // Each segment gets time in proportion to its straight-line length, which keeps the
            // speed close to even along the whole path.
            times[i] = Vector3.Distance(nodes[i + 1, 0], nodes[i, 0]) / totallength * totaltime;
        }
    }

    Vector3[] NormalizePath(List<Vector3> points)
    {
        // The shortest input segment becomes the target length, and every longer segment is split
        // at its curve midpoint until none is longer than it. A repeated point gives no length to
        // aim at, so it is left out.
        minsegmentlen = 1000000f;
        for (int i = 0; i < points.Count - 1; i++)
        {
            if (Vector3.Distance(points[i + 1], points[i]) > 0)
                minsegmentlen = Mathf.Min(minsegmentlen, Vector3.Distance(points[i + 1], points[i]));
        }
        bool done = false;
        while (!done)
        {
            done = true;

            //initialize variables
            numpoints = points.Count;
            // Nodes and tangents are rebuilt from the current list on every pass, so each split
            // uses tangents that include earlier inserts.
            nodes = new Vector3[numpoints, 2];
            for (int i = 0; i < numpoints; i++)
            {
                nodes[i, 0] = points[i];
            }

            //calculate tangents
            CalculateTangents();

            //check if each segment needs to be subdivided
            for (int i = 0; i < points.Count - 1; i++)
            {
                //do acceptance test,                
                if (Vector3.Distance(points[i + 1], points[i]) > minsegmentlen)
                {
                    //we found an unacceptable segment. Subdivide it and start the loop again
                    done = false;
                    float ctrlt0, ctrlt1, ctrlt2, ctrlt3;
                    float t = 0.5f;
                    ctrlt0 = 2 * t * t * t - 3 * t * t + 1;
                    ctrlt1 = -2 * t * t * t + 3 * t * t;
                    ctrlt2 = t * t * t - 2 * t * t + t;
                    ctrlt3 = t * t * t - t * t;
                    Vector3 pos = nodes[i, 0] * ctrlt0 + nodes[i + 1, 0] * ctrlt1 + nodes[i, 1] * ctrlt2 + nodes[i + 1, 1] * ctrlt3;
                    // Inserts into the list the caller passed in. After the split the scan starts
                    // over from the first segment.
                    points.Insert(i + 1, pos);
                    break;
                }
            }
        }
        return points.ToArray();
    }
#endregion
}
