/*
 * Steers a nurse NavMeshAgent by choosing a new destination every 0.2 seconds, starting one second
 * after Start. Each tick it reads the three target lists that NurseFieldOfView fills, keeps only
 * targets whose controller reports no mask, and picks the closest. It also asks every other nurse
 * found by the "Nurse" tag for that nurse's own closest unmasked target. Infected targets take
 * priority over ptInfected ones, which take priority over patients. Only when all three tiers are
 * empty does the nurse chase its last seen point, patrol random waypoints, or wander. Colliding
 * with a Patient-tagged object, or with an unmasked Infected-tagged one, gives that object a mask.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class NurseController : MonoBehaviour
{
    /// <summary>
    /// Agent that moves the nurse; its GameObject also supplies the NurseFieldOfView component in
    /// Start.
    /// </summary>
    public NavMeshAgent nurseAgent;

    /// <summary>
    /// Replaced in Start by the component found on nurseAgent's GameObject, so any inspector value
    /// is overwritten.
    /// </summary>
    public NurseFieldOfView fieldOfViewInfo;

    [SerializeField]
    public List<Waypoint> waypointsList;

    /// <summary>
    /// Copy of the chosen waypoint's position taken when it is picked, so it does not follow a
    /// waypoint that moves afterwards.
    /// </summary>
    private Vector3 currentWaypoint;
    private int currentPatrolIndex;
    /// <summary>
    /// Chooses the fallback when no tier has a target: true means chase the last seen point and
    /// then patrol, false means random wandering.
    /// </summary>
    public bool hasState;

    /// <summary>
    /// Unity instance ID of this GameObject, compared against other nurses' IDs so a nurse skips
    /// itself in nursesInScene.
    /// </summary>
    public int agentID;

    /// <summary>
    /// These three lists are rebuilt on every SetDestination tick, and other nurses read them
    /// through the getNearby methods. When a tier finds a target, the method returns early, so the
    /// lower-tier lists stay empty for that tick and other nurses see nothing in them.
    /// </summary>
    public List<Transform> unmaskedInfected = new List<Transform>();
    public List<Transform> unmaskedPtInfected = new List<Transform>();
    public List<Transform> unmaskedPatients = new List<Transform>();

    /// <summary>
    /// True while a chased target point has been set and the nurse has not yet come within 50 units
    /// of it.
    /// </summary>
    public bool lastViewedStatus;

    /// <summary>
    /// Filled once, one second after Start, so nurses that appear later are never consulted; it
    /// includes this nurse itself.
    /// </summary>
    public GameObject[] nursesInScene;

    /// <summary>
    /// Point chosen on the last successful tick. For a target taken from this nurse's own view, it
    /// is the target's position plus its forward vector, which is one unit in front of the target.
    /// </summary>
    public Vector3 lastViewedPosition;

    public List<Vector3> receivedPositions = new List<Vector3>();

    // Start is called before the first frame update
    void Start()
    {
        // Instance IDs are unique among live objects, which makes them usable to tell nurses
        // apart.
        agentID = gameObject.GetInstanceID();
        Debug.Log("MY AGENT ID: " + agentID);

        fieldOfViewInfo = nurseAgent.GetComponent<NurseFieldOfView>();
        lastViewedStatus = false;
        // Picks an initial waypoint so patrol mode has a point to move to from the first tick.
        ChangeCurrentWaypoint();

        // Nurse collection runs once; SetDestination starts at the same one-second mark and then
        // repeats every 0.2 seconds.
        Invoke("CollectNursesInScene", 1.0f);
        InvokeRepeating("SetDestination", 1.0f, 0.2f);

        Debug.Log(hasState);
    }

    /// <summary>
    /// Caches every "Nurse"-tagged object and logs which one is this nurse. Each cached object must
    /// carry a NurseController, because SetDestination reads one from every entry.
    /// </summary>
    void CollectNursesInScene()
    {
        nursesInScene = GameObject.FindGameObjectsWithTag("Nurse");

        foreach(GameObject nurse in nursesInScene)
        {
            if(nurse.GetComponent<NurseController>().agentID == agentID)
            {
                Debug.Log("OWN AGENT ID: " + nurse.GetComponent<NurseController>().agentID);
            }
            else
            {
                Debug.Log("OTHER AGENT ID: " + nurse.GetComponent<NurseController>().agentID);
            }
        }
    }

    /// <summary>
    /// Runs three tiers in the same pattern: filter the visible list down to unmasked targets, find
    /// the nearest, then let closer reports from other nurses replace it. The first tier that
    /// yields a point sends the agent there and returns. distanceInfected doubles as a found flag,
    /// so any value of 0 or more means a target was chosen.
    /// </summary>
    private void SetDestination()
    {
        Debug.Log("Setting destination");

        // -1 marks that nothing has been found yet. A tier that finds anything returns, so this
        // value is still -1 when each later tier starts.
        float distanceInfected = -1f;
        Vector3 target_dir = Vector3.zero;

        // Cleared before refilling so other nurses never read targets left over from an earlier
        // tick.
        unmaskedInfected.Clear();
        unmaskedPtInfected.Clear();
        unmaskedPatients.Clear();

        if(fieldOfViewInfo.infectedTargets.Count > 0)
        {
            for(int i = 0; i < fieldOfViewInfo.infectedTargets.Count; i++)
            {
                // Targets without an InfectedController are skipped, as are ones that already have
                // a mask.
                if( fieldOfViewInfo.infectedTargets[i].gameObject.GetComponent<InfectedController>() != null && !fieldOfViewInfo.infectedTargets[i].gameObject.GetComponent<InfectedController>().hasMask() )
                {
                    unmaskedInfected.Add(fieldOfViewInfo.infectedTargets[i]);
                    Debug.Log("FOUND UNMASKED INFECTED");
                }
            }
        }


        // Linear nearest search: the first entry seeds the distance, and later entries replace it
        // only when strictly closer, so ties keep the earlier entry. For example, unmasked
        // infected at 30 and 20 units leave distanceInfected at 20 with that target's point.
        if(unmaskedInfected.Count > 0)
        {
            for(int i = 0; i < unmaskedInfected.Count; i++)
            {
                //INIT
                if( i == 0 )
                {
                    distanceInfected = Vector3.Distance(nurseAgent.transform.position, unmaskedInfected[i].transform.position);
                    // Aims one unit ahead of the target along its facing, not at its centre.
                    target_dir = unmaskedInfected[i].transform.position + unmaskedInfected[i].transform.forward;
                    Debug.Log("DISTANCE TO INFECTED: " + distanceInfected);
                }
                
                else
                {
                    //Current Iteration
                    float auxDistance = Vector3.Distance(nurseAgent.transform.position, unmaskedInfected[i].transform.position);
                    Debug.Log("DISTANCE TO INFECTED: " + auxDistance);
                    if(auxDistance < distanceInfected)
                    {
                        distanceInfected = auxDistance;
                        target_dir = unmaskedInfected[i].transform.position + unmaskedInfected[i].transform.forward;
                    }
                }
            }
        }

        // Each other nurse reports its own nearest unmasked infected, measured from this nurse's
        // position and limited to under 100 units from the target's centre. The check below then
        // measures to the reported point, which is one unit ahead of the target. A target at 99.5
        // units can therefore be reported yet rejected here if its forward point lies at 100.5.
        foreach(GameObject nurse in nursesInScene)
        {
            if(nurse.GetComponent<NurseController>().agentID != agentID)
            {
                Vector3? tempPos = nurse.GetComponent<NurseController>().getNearbyInfected(nurseAgent.transform.position);
                if(tempPos != null)
                {
                    float tempDistance = Vector3.Distance(nurseAgent.transform.position, tempPos.Value);
                    if(tempDistance <= 100f)
                    {
                        // With nothing found in view, any accepted report is taken; otherwise a
                        // report must be strictly closer than the current choice.
                        if(distanceInfected < 0)
                        {
                            distanceInfected = tempDistance;
                            target_dir = tempPos.Value;
                            Debug.Log("FOUND INFECTED OUTSIDE OF FOV");
                        }
                        else
                        {
                            if(tempDistance < distanceInfected)
                            {
                                distanceInfected = tempDistance;
                                target_dir = tempPos.Value;
                                Debug.Log("FOUND INFECTED OUTSIDE OF FOV");
                            }
                        }
                        
                    }
                }
            }
        }

        // A target from this tier is remembered and chased, and the lower tiers are not examined
        // on this tick.
        if(distanceInfected >= 0)
        {
            lastViewedPosition = target_dir;
            lastViewedStatus = true;
            nurseAgent.SetDestination(lastViewedPosition);
            return;
        }

        // Second tier, which has the same structure but reads ptInfectedTargets and requires a
        // PatientController without a mask.
        if(fieldOfViewInfo.ptInfectedTargets.Count > 0)
        {
            for(int i = 0; i < fieldOfViewInfo.ptInfectedTargets.Count; i++)
            {
                if( fieldOfViewInfo.ptInfectedTargets[i].gameObject.GetComponent<PatientController>() != null && !fieldOfViewInfo.ptInfectedTargets[i].gameObject.GetComponent<PatientController>().hasMask() )
                {
                    unmaskedPtInfected.Add(fieldOfViewInfo.ptInfectedTargets[i]);
                    Debug.Log("FOUND UNMASKED POTENTIALLY INFECTED");
                }
            }
        }


        if(unmaskedPtInfected.Count > 0)
        {
            for(int i = 0; i < unmaskedPtInfected.Count; i++)
            {
                //INIT
                if( i == 0 )
                {
                    distanceInfected = Vector3.Distance(nurseAgent.transform.position, unmaskedPtInfected[i].transform.position);
                    target_dir = unmaskedPtInfected[i].transform.position + unmaskedPtInfected[i].transform.forward;
                    Debug.Log("DISTANCE TO PT INFECTED: " + distanceInfected);
                }
                
                else
                {
                    //Current Iteration
                    float auxDistance = Vector3.Distance(nurseAgent.transform.position, unmaskedPtInfected[i].transform.position);
                    Debug.Log("DISTANCE TO PT INFECTED: " + auxDistance);
                    if(auxDistance < distanceInfected)
                    {
                        distanceInfected = auxDistance;
                        target_dir = unmaskedPtInfected[i].transform.position + unmaskedPtInfected[i].transform.forward;
                    }
                }
            }
        }

        // Asks other nurses for their nearest unmasked ptInfected target, using the same 100-unit
        // and strictly-closer rules as the infected tier.
        foreach(GameObject nurse in nursesInScene)
        {
            if(nurse.GetComponent<NurseController>().agentID != agentID)
            {
                Vector3? tempPos = nurse.GetComponent<NurseController>().getNearbyPtInfected(nurseAgent.transform.position);
                if(tempPos != null)
                {
                    float tempDistance = Vector3.Distance(nurseAgent.transform.position, tempPos.Value);
                    if(tempDistance <= 100f)
                    {
                        if(distanceInfected < 0)
                        {
                            distanceInfected = tempDistance;
                            target_dir = tempPos.Value;
                            Debug.Log("FOUND PT INFECTED OUTSIDE OF FOV");
                        }
                        else
                        {
                            if(tempDistance < distanceInfected)
                            {
                                distanceInfected = tempDistance;
                                target_dir = tempPos.Value;
                                Debug.Log("FOUND PT INFECTED OUTSIDE OF FOV");
                            }
                        }
                    }
                }
            }
        }

        if(distanceInfected >= 0)
        {
            lastViewedPosition = target_dir;
            lastViewedStatus = true;
            nurseAgent.SetDestination(lastViewedPosition);
            return;
        }

        // Third tier, for plain patients: the same filter by PatientController and mask.
        if(fieldOfViewInfo.patientTargets.Count > 0)
        {
            for(int i = 0; i < fieldOfViewInfo.patientTargets.Count; i++)
            {
                if( fieldOfViewInfo.patientTargets[i].gameObject.GetComponent<PatientController>() != null && !fieldOfViewInfo.patientTargets[i].gameObject.GetComponent<PatientController>().hasMask() )
                {
                    unmaskedPatients.Add(fieldOfViewInfo.patientTargets[i]);
                    Debug.Log("FOUND UNMASKED PACIENT");
                }
            }
        }


        if(unmaskedPatients.Count > 0)
        {
            for(int i = 0; i < unmaskedPatients.Count; i++)
            {
                //INIT
                if( i == 0 )
                {
                    distanceInfected = Vector3.Distance(nurseAgent.transform.position, unmaskedPatients[i].transform.position);
                    target_dir = unmaskedPatients[i].transform.position + unmaskedPatients[i].transform.forward;
                    Debug.Log("DISTANCE TO PATIENT: " + distanceInfected);
                }
                
                else
                {
                    //Current Iteration
                    float auxDistance = Vector3.Distance(nurseAgent.transform.position, unmaskedPatients[i].transform.position);
                    Debug.Log("DISTANCE TO PATIENT: " + auxDistance);
                    if(auxDistance < distanceInfected)
                    {
                        distanceInfected = auxDistance;
                        target_dir = unmaskedPatients[i].transform.position + unmaskedPatients[i].transform.forward;
                    }
                }
            }
        }

        // Asks other nurses for their nearest unmasked patient under the same rules.
        foreach(GameObject nurse in nursesInScene)
        {
            if(nurse.GetComponent<NurseController>().agentID != agentID)
            {
                Vector3? tempPos = nurse.GetComponent<NurseController>().getNearbyPatients(nurseAgent.transform.position);
                if(tempPos != null)
                {
                    float tempDistance = Vector3.Distance(nurseAgent.transform.position, tempPos.Value);
                    if(tempDistance <= 100f)
                    {
                        if(distanceInfected < 0)
                        {
                            distanceInfected = tempDistance;
                            target_dir = tempPos.Value;
                            Debug.Log("FOUND PATIENT OUTSIDE OF FOV");
                        }
                        else
                        {
                            if(tempDistance < distanceInfected)
                            {
                                distanceInfected = tempDistance;
                                target_dir = tempPos.Value;
                                Debug.Log("FOUND PATIENT OUTSIDE OF FOV");
                            }
                        }
                    }
                }
            }
        }

        if(distanceInfected >= 0)
        {
            lastViewedPosition = target_dir;
            lastViewedStatus = true;
            nurseAgent.SetDestination(lastViewedPosition);
            return;
        }


        if(hasState)
        {
            // Keeps heading to the last chosen point until within 50 units. At that distance the
            // flag clears and patrol resumes on the same tick.
            if(lastViewedStatus)
            {
                if(Vector3.Distance(nurseAgent.transform.position, lastViewedPosition) > 50f)
                {
                    Debug.Log("GOING TO LAST VIEWED POSITION");
                    nurseAgent.SetDestination(lastViewedPosition);
                    return;
                }
                else
                {
                    lastViewedStatus = false;
                }
            }

            if(currentWaypoint != null)
            {

                Debug.Log(Vector3.Distance(nurseAgent.transform.position, currentWaypoint));
                // Within 50 units of the waypoint a new random one is drawn; it can be the same
                // index again.
                if(Vector3.Distance(nurseAgent.transform.position, currentWaypoint) < 50f)
                {
                    Debug.Log("CHANGING WAYPOINT");
                    ChangeCurrentWaypoint();
                }
            }
            
			// Reissued on every tick, even when the waypoint has not changed.
			nurseAgent.SetDestination(currentWaypoint);
                
        }
        else
        {
            // 20% Chance de mudar a direção
            if(Random.Range(0, 10) >= 8)
            {
                // Turns 90 degrees about the world Y axis and does not move on this tick; later
                // ticks head 10 units ahead along the new facing.
                nurseAgent.transform.Rotate(0,90f,0, Space.World);
                return;
            }
            nurseAgent.SetDestination(nurseAgent.transform.position + 10 * nurseAgent.transform.forward);
        }
        
    }


    private void ChangeCurrentWaypoint()
	{
		// The guard keeps ChangePatrolPoint from running on an empty list, where Random.Range(0,
		// 0) would give an invalid index.
		if(waypointsList != null && waypointsList.Count > 0)
		{
            ChangePatrolPoint();
			currentWaypoint = waypointsList[currentPatrolIndex].transform.position;
		}
	}

    private void ChangePatrolPoint()
    {
        // The integer overload returns 0 to Count-1, so the index is always valid for the current
        // list.
        currentPatrolIndex = Random.Range(0, waypointsList.Count);
    }

    /// <summary>
    /// Returns the nearest entry of this nurse's unmaskedInfected, as computed on its last tick,
    /// measured from the caller's position. The result is the target's position plus its forward
    /// vector when that target is strictly under 100 units away, and null otherwise, including when
    /// the list is empty. indice is set on the first iteration, so it is valid whenever the list
    /// has entries.
    /// </summary>
    public Vector3? getNearbyInfected(Vector3 position)
    {
        int indice = -1;
        float auxDistance = -1f;

        if(unmaskedInfected.Count > 0)
        {
            for(int i = 0; i < unmaskedInfected.Count; i++)
            {
                
                if( i == 0 )
                {
                    auxDistance = Vector3.Distance(position, unmaskedInfected[i].transform.position);
                    indice = i;
                }
                else
                {
                    float auxAuxDistance = Vector3.Distance(position, unmaskedInfected[i].transform.position);
                    if(auxAuxDistance < auxDistance)
                    {
                        auxDistance = auxAuxDistance;
                        indice = i;
                    }
                }
            }

            if(auxDistance < 100f)
            {
                return unmaskedInfected[indice].transform.position + unmaskedInfected[indice].transform.forward;
            }
            
        }

        return null;
    }

    /// <summary>
    /// Same nearest search and 100-unit cutoff as getNearbyInfected, over unmaskedPtInfected.
    /// </summary>
    public Vector3? getNearbyPtInfected(Vector3 position)
    {
        int indice = -1;
        float auxDistance = -1f;

        if(unmaskedPtInfected.Count > 0)
        {
            for(int i = 0; i < unmaskedPtInfected.Count; i++)
            {
                
                if( i == 0 )
                {
                    auxDistance = Vector3.Distance(position, unmaskedPtInfected[i].transform.position);
                    indice = i;
                }
                else
                {
                    float auxAuxDistance = Vector3.Distance(position, unmaskedPtInfected[i].transform.position);
                    if(auxAuxDistance < auxDistance)
                    {
                        auxDistance = auxAuxDistance;
                        indice = i;
                    }
                }
            }

            if(auxDistance < 100f)
            {
                return unmaskedPtInfected[indice].transform.position + unmaskedPtInfected[indice].transform.forward;
            }
            
        }

        return null;
    }

    /// <summary>
    /// Same nearest search and 100-unit cutoff as getNearbyInfected, over unmaskedPatients.
    /// </summary>
    public Vector3? getNearbyPatients(Vector3 position)
    {
        int indice = -1;
        float auxDistance = -1f;

        if(unmaskedPatients.Count > 0)
        {
            for(int i = 0; i < unmaskedPatients.Count; i++)
            {
                
                if( i == 0 )
                {
                    auxDistance = Vector3.Distance(position, unmaskedPatients[i].transform.position);
                    indice = i;
                }
                else
                {
                    float auxAuxDistance = Vector3.Distance(position, unmaskedPatients[i].transform.position);
                    if(auxAuxDistance < auxDistance)
                    {
                        auxDistance = auxAuxDistance;
                        indice = i;
                    }
                }
            }

            if(auxDistance < 100f)
            {
                return unmaskedPatients[indice].transform.position + unmaskedPatients[indice].transform.forward;
            }
            
        }

        return null;
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnCollisionEnter(Collision collision)
    {
        // Patients get a mask without a mask check. receiveMask re-tags them "Masked", so a later
        // collision no longer matches this branch.
        if(collision.gameObject.tag == "Patient" && collision.gameObject.activeInHierarchy && collision.gameObject.activeSelf)
        {
            collision.gameObject.GetComponent<PatientController>().receiveMask();
        }

        else if(collision.gameObject.tag == "Infected" && !collision.gameObject.GetComponent<InfectedController>().hasMask() && collision.gameObject.activeInHierarchy && collision.gameObject.activeSelf)
        {
            collision.gameObject.GetComponent<InfectedController>().receiveMask();
        }
        
    }
}
