/*
 * Drives an infected agent between randomly chosen waypoints and infects patients it touches. An
 * unmasked patient is infected with probability gameController.infection, and a masked one on
 * layer 9 or 12 with a tenth of it. The objectHit flag allows one roll per contact until the next
 * exit. receiveMask converts this agent to Masked and counts it in GameController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class InfectedController : MonoBehaviour
{
    public NavMeshAgent infectedAgent;
    public GameController gameController;
    private int currentPatrolIndex;
    private float posX;
    private float posZ;
    private float randomNumber;
    /// <summary>
    /// Shared by all contacts, so while one contact is active, collisions with other patients are
    /// ignored.
    /// </summary>
    private bool objectHit;
    public bool isTemporary;
    private bool mask;
    public GameObject Mask;
    public bool isMasked;

    [SerializeField]
    public List<Waypoint> waypointsList;

    // Start is called before the first frame update
    private void Start()
    {
       // Picks a new random waypoint every 6 seconds after a 1 second delay; the same waypoint can
       // be picked again.
       InvokeRepeating("SetDestination", 1.0f, 6.0f);
       objectHit = false;
       isTemporary = false;
    }

    void SetDestination()
    {
        if (waypointsList != null)
        {
            ChangePatrolPoint();
            Vector3 targetVector = waypointsList[currentPatrolIndex].transform.position;
            infectedAgent.SetDestination(targetVector);
        }
    }

    void ChangePatrolPoint()
    {
        currentPatrolIndex = Random.Range(0, waypointsList.Count);
    }
    
    void OnCollisionEnter(Collision collision)
    {
        // Drawn on every collision, and used only if one of the tag checks passes.
        randomNumber = Random.Range(0.0f, 1.0f);
        if (collision.gameObject.tag == "Patient" && !objectHit && !collision.gameObject.GetComponent<PatientController>().isInfected && !collision.gameObject.GetComponent<PatientController>().hasMask())
        {
            if (randomNumber < gameController.infection)
            {
                collision.gameObject.GetComponent<PatientController>().isInfected = true;
                gameController.GetComponent<GameController>().numberOfInfectedPatients++;
                objectHit = true;
            }
            else
            {
                // A failed roll still sets objectHit, so staying in contact gives no second
                // chance.
                objectHit = true;
            }
        }

        if (collision.gameObject.tag == "Masked" && (collision.gameObject.layer == 9 || collision.gameObject.layer == 12) && !objectHit && !collision.gameObject.GetComponent<PatientController>().isInfected && collision.gameObject.GetComponent<PatientController>().hasMask())
        {
            // Example: with infection 0.5, an unmasked patient is infected when the roll is below
            // 0.5, and a masked one only when it is below 0.05.
            if (randomNumber < gameController.infection/10.0f)
            {
                collision.gameObject.GetComponent<PatientController>().isInfected = true;
                gameController.GetComponent<GameController>().numberOfInfectedPatients++;
                objectHit = true;
            }
            else
            {
                objectHit = true;
            }
        }
    }
    void OnCollisionExit(Collision collision)
    {
        // Leaving any patient or masked object clears the flag, allowing the next contact to roll
        // again.
        if (collision.gameObject.tag == "Patient" || collision.gameObject.tag == "Masked")
        {
            if (objectHit)
            {
                objectHit = false;
            }
        }
    }

    public bool hasMask()
    {
        return mask;
    }
    public void receiveMask()
    {
        mask = true;
        Mask.SetActive(true);
        // Only an agent still tagged Infected is counted, so repeated calls raise maskedCount at
        // most once.
        if (gameObject.tag == "Infected")
            gameController.GetComponent<GameController>().maskedCount++;
        gameObject.tag = "Masked";
    }
}
