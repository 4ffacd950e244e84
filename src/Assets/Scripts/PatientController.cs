/*
 * Moves a patient NavMeshAgent toward a new random point every five seconds, spreads infection to
 * other patients on collision, and tracks the mask state. receiveMask turns on the Mask object,
 * re-tags the patient "Masked", and counts it once in GameController. CalculateInfectionProb turns
 * the interaction count into totalInfectionProb, which NurseFieldOfView raises and reads.
 */
using UnityEngine;
using UnityEngine.AI;

public class PatientController : MonoBehaviour
{
    public GameController gameController;
    public GameObject patientGameObject;

    // Variables used for the patient movement to generate random points
    private float posX;
    private float posZ;

    // Generate navmesh for the agent
    public NavMeshAgent patientAgent;

    /// <summary>
    /// Identifier for each patient.
    /// </summary>
    public int patientID;       // A unique ID for each patient
    public bool isInfected;
    public int interactionCounter;
    /// <summary>
    /// interactionCounter times infectionProb, divided by 10 when masked; it is not capped at 1.
    /// </summary>
    public float totalInfectionProb;

    // Randomize infection chance per encounter
    private float randomNumber;
    public float infectionProb;
    private bool objectHit;
    private bool mask;
    public GameObject Mask;
    public bool isMasked;

    // Start is called before the first frame update
    void Start()
    {
        // The first move happens after one second and then every five seconds; the target y is
        // fixed at 45.
        InvokeRepeating("SetPatientDestination", 1.0f, 5.0f);
        isInfected = false;
        objectHit = false;
        interactionCounter = 0;
        // Copied once at Start, so later changes to gameController.infection do not affect
        // CalculateInfectionProb.
        infectionProb = gameController.infection;
        CalculateInfectionProb();
    }

    private void SetPatientDestination()
    {
        posX = Random.Range(-500.0f, 500.0f);
        posZ = Random.Range(-690.0f, 690.0f);
        patientAgent.SetDestination(new Vector3(posX, 45f, posZ));
    }

    void OnCollisionEnter(Collision collision)
    {
        // Drawn on every collision, including ones that match neither branch.
        randomNumber = Random.Range(0.0f, 1.0f);
        // An infected, unmasked patient infects a non-infected "Patient"-tagged object with
        // probability infection. objectHit then blocks further attempts until a collision exit.
        if(collision.gameObject.tag == "Patient" && objectHit == false && isInfected == true && !mask && !collision.gameObject.GetComponent<PatientController>().isInfected)
        {
            if(randomNumber < gameController.infection)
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
        if(collision.gameObject.tag == "Patient" && objectHit == false && isInfected == true && mask && !collision.gameObject.GetComponent<PatientController>().isInfected)
        {
            // A masked carrier spreads at a tenth of the rate; for example, infection 0.3 gives
            // 0.03.
            if(randomNumber < gameController.infection/10)
            {
                collision.gameObject.GetComponent<PatientController>().isInfected = true;
                gameController.GetComponent<GameController>().numberOfInfectedPatients++;
                objectHit = true;
                return;
            }
            else
            {
                objectHit = true;
                return;
            }
        }
    }

    
    void OnCollisionExit(Collision collision)
    {
        // Only exits from Patient or Masked objects re-arm spreading.
        if((collision.gameObject.tag == "Patient" || collision.gameObject.tag == "Masked") && objectHit == true && isInfected == true)
        {
            objectHit = false;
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
        if(transform.gameObject.tag == "Patient")
        {
            // Only the first call while still tagged "Patient" adds to maskedCount, because the
            // re-tag below stops later calls from counting.
            gameController.GetComponent<GameController>().maskedCount++;
        }
        transform.gameObject.tag = "Masked";
    }
    public void CalculateInfectionProb()
    {
        if(mask)
        {
            // For example, with 4 interactions and infectionProb 0.2, the result is 0.08 masked
            // and 0.8 unmasked.
            totalInfectionProb = interactionCounter * infectionProb / 10;
            return;
        }
        totalInfectionProb = interactionCounter * infectionProb;
    }
}
