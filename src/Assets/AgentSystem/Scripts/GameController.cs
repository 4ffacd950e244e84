/*
 * Runs one simulation round: reads spawn counts and an infection probability from the UI, spawns
 * nurse, patient and infected agents on the first Play, and shows a game-over panel once the
 * masked count equals the infected, patient and patient-infected counts combined. Awake freezes
 * time and collects the houses. PlayGame hides some patients inside randomly chosen houses painted
 * red. PatientLeavesHouse releases one of them on each repeat. Pausing is done only through
 * Time.timeScale, and SwitchView swaps infected patients with switchInfected instances and back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
{
    public int nurseSpawnCount;
    public int patientSpawnCount;
    public int infectedSpawnCount;
    public int ptInfectedSpawnCount;
    /// <summary>
    /// Incremented by InfectedController.receiveMask and compared in Update against the population
    /// counts to end the round.
    /// </summary>
    public int maskedCount;
    /// <summary>
    /// Per-contact infection probability read by InfectedController, so it is meant to lie between
    /// 0 and 1.
    /// </summary>
    public float infection;
    [SerializeField] private InputField nurseInput;
    [SerializeField] private InputField patientInput;
    [SerializeField] private InputField infectedInput;
    [SerializeField] private Slider infectionSlider;
    [SerializeField] public bool hasInternalState;
    [SerializeField] public bool isRLAgent;
    private float inHouseProbability;
    private bool isGamePaused;
    private bool isMenuVisible;
    private bool isControlVisible;
    /// <summary>
    /// True until the first PlayGame spawns agents; it separates the first start from a resume and
    /// keeps the game-over check off before spawning.
    /// </summary>
    private bool playFlag;
    private float beginTime;
    private float totalTimePassed;
    private Scene gameLevel;
    public GameObject inputMenu;
    public GameObject controlMenu;
    public GameObject gameOver;
    [SerializeField] public Text visibilityOption;
    [SerializeField] public Text infectionRatio;
    [SerializeField] public Text nurseCurrentCount;
    [SerializeField] public Text patientCurrentCount;
    [SerializeField] public Text infectedCurrentCount;
    [SerializeField] public Text ptInfectedCurrentCount;
    [SerializeField] public Text MaskedCurrentCount;
    [SerializeField] public Text totalTime;
    [SerializeField] public Text totalInfected;
    public Material redHouse;
    public Material normalHouse;
    public GameObject nurse;
    public float nursePosX;
    public float nursePosZ;
    public GameObject nurseRL;
    public GameObject patient;
    public float patientPosX;
    public float patientPosZ;
    public GameObject infected;
    public float infectedPosX;
    public float infectedPosZ;
    List<GameObject> listOfPatients;
    List<GameObject> listOfTemporaryInfected;
    /// <summary>
    /// Houses that can still receive a patient; a house leaves this list when one is placed inside
    /// it.
    /// </summary>
    List<GameObject> listOfHouses;
    /// <summary>
    /// Kept parallel to listOfInsidePatients: both are appended and removed at the same index, so
    /// entry k of each belongs together.
    /// </summary>
    List<GameObject> changedListOfHouses;
    List<GameObject> listOfInsidePatients;
    private bool isNurseView;
    public GameObject switchInfected;
    public int numberOfInfectedPatients;

    void Awake()
    {
        // Time stays frozen until PlayGame, so agents and scaled timers do not advance while the
        // input menu is open.
        Time.timeScale = 0;
        isRLAgent = false;
        isGamePaused = true;
        isMenuVisible = true;
        isControlVisible = false;
        playFlag = true;
        hasInternalState = false;
        isNurseView = true;
        ptInfectedSpawnCount = 0;
        maskedCount = 0;
        gameLevel = SceneManager.GetActiveScene();
        listOfPatients = new List<GameObject>();
        listOfTemporaryInfected = new List<GameObject>();
        listOfHouses = new List<GameObject>();
        changedListOfHouses = new List<GameObject>();
        listOfInsidePatients = new List<GameObject>();
        // Each patient has a 30% chance of starting hidden inside a house.
        inHouseProbability = 0.30f;
        numberOfInfectedPatients = 0;
        // FindObjectsOfTypeAll also returns inactive objects, so houses that are currently
        // disabled are collected too.
        foreach (GameObject g in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
        {
            if (g.tag == "House")
            {
                listOfHouses.Add(g);
            }
        }
        // Releases one housed patient every 6 seconds, starting 6 seconds in.
        InvokeRepeating("PatientLeavesHouse", 6.0f, 6.0f);
    }

    // Update is called once per frame
    void Update()
    {
        nurseCurrentCount.text = nurseSpawnCount.ToString();
        patientCurrentCount.text = patientSpawnCount.ToString();
        infectedCurrentCount.text = infectedSpawnCount.ToString();
        ptInfectedCurrentCount.text = ptInfectedSpawnCount.ToString();
        MaskedCurrentCount.text = maskedCount.ToString();

        // Ends the round when every agent counted is masked. For example, with 10 patients, 3
        // infected and 0 patient-infected, this fires once maskedCount reaches 13.
        if (maskedCount == infectedSpawnCount + patientSpawnCount + ptInfectedSpawnCount && !playFlag)
        {
            // Time.time is scaled time, so periods spent paused are not counted in the reported
            // duration.
            totalTimePassed = Time.time - beginTime;
            totalTime.text = string.Format("{0:N2}", totalTimePassed) + " s";
            Time.timeScale = 0;
            totalInfected.text = "" + numberOfInfectedPatients;
            gameOver.SetActive(true);
        }

        // Return and C both reload the active scene, which resets every count and list.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            SceneManager.LoadScene(gameLevel.name);
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            PlayGame();
        }
        if (Input.GetKeyDown(KeyCode.X))
        {
            PauseGame();
        }
        if (Input.GetKeyDown(KeyCode.C))
        {
            ResetGame();
        }
        if (Input.GetKeyDown(KeyCode.V))
        {
            SwitchView();
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            ShowInputMenu();
        }
        if (Input.GetKeyDown(KeyCode.M))
        {
            ShowControlMenu();
        }
    }

    /// <summary>
    /// Empty input keeps the previous count, and text that is not an integer makes int.Parse throw.
    /// </summary>
    public void GetNumberOfNurses(string number)
    {
        if (number != "")
        {
            Debug.Log("Nurses = " + number);
            nurseSpawnCount = int.Parse(number);
        }
    }

    public void GetNumberOfPatients(string number)
    {
        if (number != "")
        {
            Debug.Log("Patients = " + number);
            patientSpawnCount = int.Parse(number);
        }
    }

    public void GetNumberOfInfected(string number)
    {
        if (number != "")
        {
            Debug.Log("Infected = " + number);
            infectedSpawnCount = int.Parse(number);
        }
    }

    public void GetInfectionRatio(float ratio)
    {
        infection = ratio;
        infectionRatio.text = string.Format("{0:N2}", infection);
    }
    
    public void SetInternalStateProperty(bool state)
    {
        hasInternalState = state;
    }

    public void ChangeAgentType(bool type)
    {
        isRLAgent = type;
    }

    /// <summary>
    /// Has no effect when already paused, so repeated presses are harmless.
    /// </summary>
    public void PauseGame()
    {
        if (!isGamePaused)
        {
            Time.timeScale = 0;
            isGamePaused = true;
        }
    }

    /// <summary>
    /// Also toggles pause, so switching views resumes a paused game and pauses a running one.
    /// </summary>
    public void SwitchView()
    {
        if (!isGamePaused)
        {
            Time.timeScale = 0;
            isGamePaused = true;
        }
        else
        {
            Time.timeScale = 1;
            isGamePaused = false;
        }
        // From nurse view, each infected patient, or each infected masked one on layer 9 or 12, is
        // hidden and a switchInfected instance is placed at its position and rotation.
        if (isNurseView)
        {
            foreach (GameObject g in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
            {
                if (g.tag == "Patient")
                {
                    if (g.GetComponent<PatientController>().isInfected == true)
                    {
                        listOfPatients.Add(g);
                        g.SetActive(false);
                        GameObject tempInf = Instantiate(switchInfected, g.transform.position, g.transform.rotation);
                        listOfTemporaryInfected.Add(tempInf);
                    }
                }
                if (g.tag == "Masked")
                {
                    if (g.layer == 9 || g.layer == 12)
                    {
                        if (g.GetComponent<PatientController>().isInfected == true)
                        {
                            listOfPatients.Add(g);
                            g.SetActive(false);
                            GameObject tempInf = Instantiate(switchInfected, g.transform.position, g.transform.rotation);
                            listOfTemporaryInfected.Add(tempInf);
                        }
                    }
                }
            }
            isNurseView = false;
        }
        else
        {
            // Back to nurse view: the temporary instances are destroyed and the hidden originals
            // are reactivated.
            foreach (var g in listOfTemporaryInfected)
            {
                Destroy(g);
            }
            foreach (var g in listOfPatients)
            {
                g.SetActive(true);
            }
            isNurseView = true;
        }
    }

    public void PlayGame()
    {
        // Acts only while paused; the first call spawns everything, and later calls just resume.
        if(isGamePaused)
        {
            if (playFlag == true)
            {
                if (isRLAgent)
                {
                    // Instantiate nurses
                    for (int i = 0; i < nurseSpawnCount; i++)
                    {
                        // Spawn area is x in [-500, 500] and z in [-690, 690] at height 45, the
                        // same for nurses, patients and infected.
                        nursePosX = Random.Range(-500.0f, 500.0f);
                        nursePosZ = Random.Range(-690.0f, 690.0f);
                        // The RL variant uses the nurseRL prefab but the plain nurse prefab's
                        // rotation, and it gets no hasState setting.
                        GameObject nurseRLInst = Instantiate(nurseRL, new Vector3(nursePosX, 45, nursePosZ), nurse.transform.rotation);
                        nurseRLInst.SetActive(true);
                    }
                }
                else
                {
                    // Instantiate nurses
                    for (int i = 0; i < nurseSpawnCount; i++)
                    {
                        nursePosX = Random.Range(-500.0f, 500.0f);
                        nursePosZ = Random.Range(-690.0f, 690.0f);
                        GameObject nurseInst = Instantiate(nurse, new Vector3(nursePosX, 45, nursePosZ), nurse.transform.rotation);
                        nurseInst.SetActive(true);
                        nurseInst.GetComponent<NurseController>().hasState = hasInternalState;
                    }
                }
                // Instantiate patients
                for (int i = 0; i < patientSpawnCount; i++)
                {
                    // Random.Range(0, 1) on floats includes both ends, so with inHouseProbability
                    // 0.30 about 30% of patients go into a house while houses remain.
                    if(Random.Range(0.0f, 1.0f) <= inHouseProbability && listOfHouses.Count > 0)
                    {
                        // The int overload excludes the upper bound, so j is a valid index from 0
                        // to Count-1.
                        int j = Random.Range(0, listOfHouses.Count);
                        listOfHouses[j].GetComponent<MeshRenderer>().material = redHouse;
                        changedListOfHouses.Add(listOfHouses[j]);
                        // Removing the house guarantees each house holds at most one patient.
                        listOfHouses.Remove(listOfHouses[j]);
                        // The housed patient is created inactive at the prefab's position;
                        // PatientLeavesHouse moves it out later.
                        GameObject patientInHouse = Instantiate(patient, patient.transform.position, patient.transform.rotation);
                        // IDs run from 1 to patientSpawnCount whether or not the patient starts
                        // inside a house.
                        patientInHouse.GetComponent<PatientController>().patientID = i + 1;
                        listOfInsidePatients.Add(patientInHouse);
                        patientInHouse.SetActive(false);
                    }
                    else
                    {
                        patientPosX = Random.Range(-500.0f, 500.0f);
                        patientPosZ = Random.Range(-690.0f, 690.0f);
                        GameObject patientInst = Instantiate(patient, new Vector3(patientPosX, 45, patientPosZ), patient.transform.rotation);
                        patientInst.GetComponent<PatientController>().patientID = i + 1;
                        patientInst.SetActive(true);
                    }
                }

                // Instantiate infected
                for (int i = 0; i < infectedSpawnCount; i++)
                {
                    infectedPosX = Random.Range(-500.0f, 500.0f);
                    infectedPosZ = Random.Range(-690.0f, 690.0f);
                    GameObject infectedInst = Instantiate(infected, new Vector3(infectedPosX, 45, infectedPosZ), infected.transform.rotation);
                    infectedInst.SetActive(true);
                }
                Time.timeScale = 1;
                isGamePaused = false;
                playFlag = false;
                // Start time for the game-over duration, taken when time starts flowing.
                beginTime = Time.time;
            }
            else
            {
                Time.timeScale = 1;
                isGamePaused = false;
            }
        }
    }
    public void ShowInputMenu()
    {

        if(isMenuVisible)
        {
            isMenuVisible = false;
            // The label names the action the button will perform next, so it reads SHOW while the
            // menu is hidden.
            visibilityOption.text = "SHOW";
            inputMenu.SetActive(false);
        }
        else
        {
            isMenuVisible = true;
            visibilityOption.text = "HIDE";
            inputMenu.SetActive(true);
        }
    }

    public void ShowControlMenu()
    {

        // Opening the controls pauses the game, but closing them does not resume it; PlayGame must
        // be called again.
        if (!isControlVisible)
        {
            isControlVisible = true;
            PauseGame();
            controlMenu.SetActive(true);
        }
        else
        {
            isControlVisible = false;
            controlMenu.SetActive(false);
        }
    }

    public void ResetGame()
    {
        SceneManager.LoadScene(gameLevel.name);
    }

    public void PatientLeavesHouse()
    {
        // With an empty list, Random.Range(0, 0) returns 0, but the value is unused because of the
        // check below.
        int j = Random.Range(0, changedListOfHouses.Count);
        if (changedListOfHouses.Count > 0)
        {
            GameObject changedBackHouse = changedListOfHouses[j];
            changedListOfHouses.Remove(changedBackHouse);
            changedBackHouse.GetComponent<MeshRenderer>().material = normalHouse;


            // The same index j is used for the patient, relying on the two lists staying aligned.
            GameObject leavingOutPatient = listOfInsidePatients[j];
            listOfInsidePatients.Remove(leavingOutPatient);

            // Houses on the map edges get the patient placed 10 units inward. For example, a house
            // at x = -530, z = 100 releases its patient at x = -520, z = 100. The comparisons need
            // exact float equality.
            if(changedBackHouse.transform.position.x == -530.0f)
            {
                leavingOutPatient.transform.position = changedBackHouse.transform.position + new Vector3(10.0f, 0.0f, 0.0f);
            }
            else if(changedBackHouse.transform.position.z == 715.0f)
            {
                leavingOutPatient.transform.position = changedBackHouse.transform.position + new Vector3(0.0f, 0.0f, -10.0f);
            }
            else if(changedBackHouse.transform.position.x == 530.0f)
            {
                leavingOutPatient.transform.position = changedBackHouse.transform.position + new Vector3(-10.0f, 0.0f, 0.0f);
            }
            else if (changedBackHouse.transform.position.z == -715.0f)
            {
                leavingOutPatient.transform.position = changedBackHouse.transform.position + new Vector3(0.0f, 0.0f, 10.0f);
            }
            else
            {
                // Any other house places the patient at the house's own position.
                leavingOutPatient.transform.position = changedBackHouse.transform.position;
            }

            leavingOutPatient.SetActive(true);
        }
    }
}
