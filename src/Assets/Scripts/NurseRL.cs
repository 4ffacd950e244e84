/*
 * Defines an ML-Agents agent that drives a Rigidbody from two actions: action 0 scales forward
 * movement and action 1 selects no turn, left, or right. Trigger contacts give rewards: +5 and a
 * mask for Patient or Infected objects, and -1 for House, Agent or Masked objects. hasEntered
 * allows only one reward until a trigger exit. Heuristic maps the W, A and D keys onto the same
 * two actions. Randomize clears all tagged patients and infected, then spawns fresh ones from
 * templates.
 */
using System.Collections.Generic;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.UI;
public class NurseRL : Agent
{
    /// <summary>
    /// Units per second, scaled by the fixed time step on each action.
    /// </summary>
    private float moveSpeed = 900f;
    /// <summary>
    /// Set by the first matching trigger and cleared by any trigger exit, so leaving one of two
    /// overlapping triggers re-enables rewards.
    /// </summary>
    private bool hasEntered = false;
    private int maskedCounter = 0;
    private Vector3 startRot;
    private Vector3 startPos;
    public GameObject patient;
    public GameObject infected;
    private List<Vector3> posList;

    /// <summary>
    /// Records the agent's spawn position and rotation when the agent initializes.
    /// </summary>
    public override void Initialize()
    {
        posList = new List<Vector3>();
        Vector3 pos1 = new Vector3(290,45,-169);
        Vector3 pos2 = new Vector3(-367,45,-346);
        Vector3 pos3 = new Vector3(227,45,373);
        Vector3 pos4 = new Vector3(227,45,522);
        Vector3 pos5 = new Vector3(227,45,652);
        Vector3 pos6 = new Vector3(471,45,455);
        Vector3 pos7 = new Vector3(224,45,-630);
        Vector3 pos8 = new Vector3(-50,45,-140);
        posList.Add(pos1);
        posList.Add(pos2);
        posList.Add(pos3);
        posList.Add(pos4);
        posList.Add(pos5);
        posList.Add(pos6);
        posList.Add(pos7);
        posList.Add(pos8);

        startPos = transform.position;
        startRot = transform.eulerAngles;
    }

    public override void CollectObservations(VectorSensor sensor)
    {
    }

    /// <summary>
    /// Action 1 is compared exactly with 1 and 2, and any other value means no turn. With speed 1
    /// and a fixed step of 0.02, each action moves 900 × 0.02 = 18 units and turns 800 × 0.02 = 16
    /// degrees.
    /// </summary>
    public override void OnActionReceived(float[] vectorAction)
    {
        float speed = vectorAction[0];
        float rotation = 0f;
        if(vectorAction[1] == 1)
            rotation = -1f;
        else if(vectorAction[1] == 2)
            rotation = 1f;

        GetComponent<Rigidbody>().MovePosition(transform.position + transform.forward * speed * moveSpeed * Time.fixedDeltaTime);
        transform.Rotate(transform.up * rotation * 800f * Time.fixedDeltaTime);
    }
    private void FixedUpdate()
    {
    }

    void OnTriggerEnter(Collider collision)
    {   
        // These are separate ifs, but the first match sets hasEntered, so at most one reward is
        // given per entry.
        if(collision.gameObject.CompareTag("Patient") && !hasEntered)
        {
            AddReward(5);
            hasEntered = true;
            collision.gameObject.GetComponent<PatientController>().receiveMask();
        }
        if(collision.gameObject.CompareTag("Infected") && !hasEntered)
        {
            AddReward(5);
            hasEntered = true;
            collision.gameObject.GetComponent<InfectedController>().receiveMask();
        }
        if(collision.gameObject.CompareTag("House") && !hasEntered)
        {
            hasEntered = true;
            AddReward(-1);
        }
        if(collision.gameObject.CompareTag("Agent") && !hasEntered)
        {
            hasEntered = true;
            AddReward(-1);
        }
        if(collision.gameObject.CompareTag("Masked") && !hasEntered)
        {
            hasEntered = true;
            AddReward(-1);
        }
    }

    /// <summary>
    /// W gives full forward speed; A wins over D when both are held, giving 1 for left and 2 for
    /// right.
    /// </summary>
    public override void Heuristic(float[] actionsOut)
    {
        actionsOut[0] = 0f;
        actionsOut[1] = 0f;
        
        if(Input.GetKey(KeyCode.W))
        {
            actionsOut[0] = 1f;
        }

        if(Input.GetKey(KeyCode.A))
        {
            actionsOut[1] = 1f;
        }
        else
            if(Input.GetKey(KeyCode.D))
        {
            actionsOut[1] = 2f;
        }
        
    }

    void OnTriggerExit(Collider collision)
    {   
        hasEntered = false;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame. Random.Range(1,10) on ints yields 1 to 9 of
    /// each kind, placed at height 45 within x ±500 and z ±690.
    /// </summary>
    private void Randomize()
    {
        GameObject[] patients = GameObject.FindGameObjectsWithTag("Patient");
        foreach(GameObject toRemove in patients)
        {
            Destroy(toRemove);
        }
        GameObject[] maskedPatients = GameObject.FindGameObjectsWithTag("Masked");
        foreach(GameObject toRemove in maskedPatients)
        {
            Destroy(toRemove);
        }
        GameObject[] infectedObjects = GameObject.FindGameObjectsWithTag("Infected");
        foreach(GameObject toRemove in infectedObjects)
        {
            Destroy(toRemove);
        }
        int patientNum = Random.Range(1,10);
        int infectedNum = Random.Range(1,10);
        for(int i = 0; i < patientNum; i++)
        {
            float x = Random.Range(-500f,500f);
            float z = Random.Range(-690f,690f);
            GameObject temp =Instantiate(patient,new Vector3(x,45,z),patient.transform.rotation);
            // Clones are activated explicitly, so the templates can be kept inactive.
            temp.SetActive(true);
            // Values above 0.8 mask the patient, which happens about one time in five.
            if(Random.Range(0f,1f)>0.8f)
                temp.GetComponent<PatientController>().receiveMask();
        }
        for(int i = 0; i < infectedNum; i++)
        {
            float x = Random.Range(-500f,500f);
            float z = Random.Range(-690f,690f);
            GameObject temp = Instantiate(infected,new Vector3(x,45,z),infected.transform.rotation);
            temp.SetActive(true);
        }
    }
    public override void OnEpisodeBegin()
    {
    } 
}
