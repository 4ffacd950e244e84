/*
 * Every half second after Start, a coroutine rebuilds three target lists. A target is kept when it
 * lies within viewRadius, inside a cone of viewAngle around forward, and has no obstacleMask
 * collider in the way; NurseController reads the results. The same pass then advances infection:
 * each Patient-tagged visible target within 60 units of a visible infected or ptInfected target
 * gets its interaction counter raised and its probability recomputed. Once that probability
 * reaches 1, the target's Outline child is shown, GameController counts shift, and the target's
 * layer is changed. A patient near several sources is counted once per source on each pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NurseFieldOfView : MonoBehaviour
{
    /// <summary>
    /// Radius of the sphere searched for colliders around the nurse.
    /// </summary>
    public float viewRadius;

    /// <summary>
    /// Full width of the view cone in degrees; the test compares against half of it.
    /// </summary>
    [Range(0, 360)]
    public float viewAngle;

    /// <summary>
    /// Each overlap query uses one of these masks; obstacleMask is used only by the line-of-sight
    /// ray.
    /// </summary>
    public LayerMask patientMask;
    public LayerMask infectedMask;
    public LayerMask obstacleMask;
    public LayerMask ptInfectedMask;

    /// <summary>
    /// Receives the patient and ptInfected spawn count changes when a patient's probability reaches
    /// 1.
    /// </summary>
    public GameController gameController;

    [HideInInspector]
    public List<Transform> patientTargets = new List<Transform>();

    [HideInInspector]
    public List<Transform> infectedTargets = new List<Transform>();

    [HideInInspector]
    public List<Transform> ptInfectedTargets = new List<Transform>();
    

    /// <summary>
    /// Waits before each scan, so the first scan happens one delay after start. The loop runs until
    /// the coroutine stops, such as when the object is disabled or destroyed.
    /// </summary>
    private IEnumerator FindTargetsWithDelay(float delay)
    {
        while(true)
        {
            yield return new WaitForSeconds(delay);
            FindVisibleTargets();
        }
    }

    /// <summary>
    /// Converts a yaw angle into a flat XZ direction measured from +Z toward +X. For example, 0
    /// degrees gives (0,0,1) and 90 gives (1,0,0); local angles add the object's current yaw.
    /// </summary>
    public Vector3 DirFromAngle(float angleInDegrees, bool angleIsGlobal)
    {
        if (!angleIsGlobal)
        {
            angleInDegrees += transform.eulerAngles.y;
        }
        return new Vector3(Mathf.Sin(angleInDegrees * Mathf.Deg2Rad), 0, Mathf.Cos(angleInDegrees * Mathf.Deg2Rad));
    }

    private void FindVisibleTargets()
    {
        patientTargets.Clear();
        infectedTargets.Clear();
        ptInfectedTargets.Clear();

        // Three separate queries are made, so a collider whose layer is in more than one mask
        // lands in more than one list.
        Collider[] patientsInViewRadius = Physics.OverlapSphere(transform.position, viewRadius, patientMask);
        Collider[] infectedsInViewRadius = Physics.OverlapSphere(transform.position, viewRadius, infectedMask);
        Collider[] ptInfectedsInViewRadius = Physics.OverlapSphere(transform.position, viewRadius, ptInfectedMask);

        for(int i = 0; i < patientsInViewRadius.Length; i++)
        {
            Transform target = patientsInViewRadius[i].transform;
            Vector3 dirToTarget = (target.position - transform.position).normalized;

            // The test is strict: with viewAngle 90, a target at 44 degrees from forward is seen
            // and one at exactly 45 is not.
            if(Vector3.Angle(transform.forward, dirToTarget) < viewAngle / 2)
            {
                float disToTarget = Vector3.Distance(transform.position, target.position);

                // The ray stops at the target's distance, so obstacles behind the target do not
                // hide it.
                if(!Physics.Raycast(transform.position, dirToTarget, disToTarget, obstacleMask))
                {
                    patientTargets.Add(target);
                }
            }
        }

        for(int i = 0; i < infectedsInViewRadius.Length; i++)
        {
            Transform target = infectedsInViewRadius[i].transform;
            Vector3 dirToTarget = (target.position - transform.position).normalized;

            if(Vector3.Angle(transform.forward, dirToTarget) < viewAngle / 2)
            {
                float disToTarget = Vector3.Distance(transform.position, target.position);

                if(!Physics.Raycast(transform.position, dirToTarget, disToTarget, obstacleMask))
                {
                    infectedTargets.Add(target);
                }
            }
        }

        for(int i = 0; i < ptInfectedsInViewRadius.Length; i++)
        {
            Transform target = ptInfectedsInViewRadius[i].transform;
            Vector3 dirToTarget = (target.position - transform.position).normalized;

            if(Vector3.Angle(transform.forward, dirToTarget) < viewAngle / 2)
            {
                float disToTarget = Vector3.Distance(transform.position, target.position);

                if(!Physics.Raycast(transform.position, dirToTarget, disToTarget, obstacleMask))
                {
                    ptInfectedTargets.Add(target);
                }
            }
        }

        

        if(infectedTargets.Count > 0 && patientTargets.Count > 0)
        {
            for(int i = 0; i < infectedTargets.Count; i++)
            {

                for(int j = 0; j < patientTargets.Count; j++)
                {
                    // The tag test skips patients already re-tagged "Masked", even when they are
                    // still in patientTargets.
                    if(Vector3.Distance(infectedTargets[i].transform.position, patientTargets[j].transform.position) <= 60f
                        && patientTargets[j].gameObject.tag == "Patient")
                    {
                        // The count rises once per source per pass while the pair stays in view
                        // within 60 units. With infectionProb 0.2 and no mask, five increments
                        // bring totalInfectionProb to 1.0.
                        patientTargets[j].gameObject.GetComponent<PatientController>().interactionCounter++;
                        patientTargets[j].gameObject.GetComponent<PatientController>().CalculateInfectionProb();
                        
                        if(patientTargets[j].gameObject.GetComponent<PatientController>().totalInfectionProb >= 1.0f)
                        {
                            // Activates outline from infected patients
                            foreach(Transform child in patientTargets[j].transform)
                            {
                                // Only an inactive child named "Outline" is switched on. Once it
                                // is active, later passes skip it, so the spawn counts shift only
                                // once per outline.
                                if(child.gameObject.activeInHierarchy == false && ( child.name == "Outline") ) 
                                {   
                                    child.gameObject.SetActive(true);
                                    gameController.ptInfectedSpawnCount++;
                                    gameController.patientSpawnCount--;
                                }
                            }

                            patientTargets[j].transform.gameObject.layer = 12;    //Changes the layer of the infected patient to prevent registering multiple times
                        }
                    }
                }

            }
        }
        // If there are potentially infected and patients in the FOV
        if(ptInfectedTargets.Count > 0 && patientTargets.Count > 0)
        {
            for(int i = 0; i < ptInfectedTargets.Count; i++)
            {

                for(int j = 0; j < patientTargets.Count; j++)
                {
                    // Same proximity rule as above, with ptInfected targets as the source.
                    if(Vector3.Distance(ptInfectedTargets[i].transform.position, patientTargets[j].transform.position) <= 60f
                        && patientTargets[j].gameObject.tag == "Patient")
                    {
                        patientTargets[j].gameObject.GetComponent<PatientController>().interactionCounter++;
                        patientTargets[j].gameObject.GetComponent<PatientController>().CalculateInfectionProb();
                        if(patientTargets[j].gameObject.GetComponent<PatientController>().totalInfectionProb >= 1.0f)
                        {
                            // Activates outline from infected patients
                            foreach(Transform child in patientTargets[j].transform)
                            {
                                if(child.gameObject.activeInHierarchy == false && ( child.name == "Outline") ) 
                                {   
                                    child.gameObject.SetActive(true);
                                    gameController.ptInfectedSpawnCount++;
                                    gameController.patientSpawnCount--;
                                }
                            }

                            patientTargets[j].transform.gameObject.layer = 12;    //Changes the layer of the infected patient to prevent registering multiple times
                        }
                    }
                }

            }
        }
        

    }

    void Start()
    {
        // Starts the scan loop by name with a half-second delay.
        StartCoroutine("FindTargetsWithDelay", .5f);
    }
}
