/*
 * Drives a randomly animated character that can be knocked into a ragdoll. Awake removes every
 * child joint and Rigidbody, leaves a kinematic, rotation-frozen root body and starts a random
 * clip from a random point. OnEnable then rolls dice to either schedule a self-triggered fall or
 * show, hide or later drop the bottle, and sets one random Animator bool. Release runs only once,
 * whether it is called directly, through Explode or through SelfDrop: it swaps the root body for a
 * jointed limb chain, pushes the hip away from a point and spawns blood effects. After that,
 * disabling the object unregisters its parent from the SpugeManager and destroys the parent.
 */
using UnityEngine;
using System.Collections;
using DigitalRuby.PyroParticles;

public class ToRagdollSpuge : MonoBehaviour
{
	public GameObject hip;
	public GameObject lThigh;
	public GameObject lKnee; 
	public GameObject rThigh;
	public GameObject rKnee;
	public GameObject spine;
	public GameObject head;
	public GameObject lUparm;
	public GameObject lForearm;
	public GameObject rUparm;
	public GameObject rForearm;
	/// <summary>
	/// Hip and spine get 7.9, thighs and knees 0.6 of it (4.74), and head and arms 0.4 (3.16).
	/// </summary>
	private float mass = 7.9f;
	private float drag = 0.06f;
	private Rigidbody[] bodies;
 
	private CharacterJoint[] joints;

	private Collider[] collis;

	/// <summary>
	/// Animator bool parameter names; OnEnable sets one, picked at random, to true.
	/// </summary>
	private string[] anims 
		= new string[]
			{"first",
			"sec",
			"third",
			"fourth" 
		};

	public Transform rootti;

	public bool isNPC;

	/// <summary>
	/// Set after the first Release; it stops the ragdoll from being built twice and marks the
	/// object for removal in OnDisable.
	/// </summary>
	private bool rDolled;

	private SpugeManager sm;

	public AudioClip[] clips;

	public AudioClip[] hits;

	private AudioSource asource;

	public GameObject bottle;

	/// <summary>
	/// Length of the chosen clip, used as the upper bound for random start offsets.
	/// </summary>
	private float duration;

	private Transform botTrans;

	public GameObject bottleBreak;

	private bool exploded;

	public GameObject[] bloods;

	private Rigidbody rbN;

	/// <summary>
	/// clips must be non-empty, because Random.Range(0, 0) returns 0 and clips[0] would then throw.
	/// The kinematic root body ignores forces until Release destroys it.
	/// </summary>
	private void Awake(){
		joints = GetComponentsInChildren<CharacterJoint>();
		bodies = GetComponentsInChildren<Rigidbody>();
		collis = GetComponentsInChildren<Collider>();
		for(int i = 0; i < joints.Length; i++){
			Destroy(joints[i]);
		}
		foreach(Rigidbody r in bodies){
			Destroy(r);

		}
		rbN = gameObject.AddComponent<Rigidbody>();
		rbN.constraints = RigidbodyConstraints.FreezeRotation;
		rbN.isKinematic = true;
		asource = GetComponent<AudioSource>();
		int ran = Random.Range(0, clips.Length);
		asource.clip = clips[ran];
		duration = clips[ran].length;
		asource.Play();
		// Seeking after Play starts the clip at a random point between 0 and its length.
		asource.time = Random.Range(0.0f, duration);
		if(bottle){
			botTrans = bottle.transform;
		}
	}

	public void SetSpugeManager(SpugeManager smanager){
		sm = smanager;
	}

	/// <summary>
	/// Same as Release but with an impulse of 700; exploded makes later calls do nothing.
	/// </summary>
	public void Explode(Vector3 pos){
			if(!exploded){
				Release(pos, 700);
				exploded = true;
			}
		
	}

	/// <summary>
	/// Only the first call acts, and hits must be non-empty. The push is horizontal because the
	/// point is moved to the hip's height. Example: with the hip at (0,1,0), the point (3,5,4)
	/// becomes (3,1,4), the direction is (-0.6,0,-0.8), and the default 450 gives an impulse of
	/// (-270,0,-360).
	/// </summary>
	public void Release(Vector3 player, float manualForce = 450){
		if(!rDolled){
			asource.Stop();
			asource.PlayOneShot(hits[Random.Range(0, hits.Length)]);
		if(rootti.GetComponent<Animator>().enabled){
			rootti.GetComponent<Animator>().enabled = false;
		}
		// Destroy is deferred, so rbN still exists during CreateRagdoll; the hip body, though, is
		// added at once and can be pushed right after.
		Destroy(rbN);
		CreateRagdoll();
			Vector3 playerAtHip = new Vector3(player.x, hip.transform.position.y, player.z);
			hip.GetComponent<Rigidbody>().AddForce((hip.transform.position-playerAtHip).normalized*manualForce, ForceMode.Impulse);
			// A non-empty bloods needs at least two entries, since ShowBlood spawns bloods[1] 0.35
			// seconds later.
			if(bloods.Length > 0){
				Instantiate(bloods[0], hip.transform.position+Vector3.up*0.4f, hip.transform.rotation);
				Invoke("ShowBlood", 0.35f);
			}
			rDolled = true;
		}
	}

	private void ShowBlood(){
		Instantiate(bloods[1], hip.transform.position+Vector3.up*0.3f, hip.transform.rotation);
	}

	/// <summary>
	/// Integer Random.Range excludes its maximum, so the wait is 2, 3 or 4 seconds and the x and z
	/// offsets run from -2 to 1. Release drops the y offset; when x and z both come out 0 (1 time
	/// in 16), the direction normalizes to zero and no impulse is applied.
	/// </summary>
	IEnumerator SelfDrop(){
		yield return new WaitForSeconds(Random.Range(2, 5));
		Vector3 ran = hip.transform.position+new Vector3(Random.Range(-2,2), Random.Range(-2, 0),Random.Range(-2, 2));
		Release(ran, 50);
		if(bottle){
			if(bottle.activeSelf){
				DropBottle();
			}
		}
	}
	/// <summary>
	/// Waits 2, 3 or 4 seconds. It is only started when bottle is set, which DropBottle needs
	/// because it reads botTrans.
	/// </summary>
	IEnumerator StartDropBottle(){
		yield return new WaitForSeconds(Random.Range(2, 5));
		DropBottle();
	}

	void DropBottle(){
		bottle.SetActive(false);
			Instantiate(bottleBreak, botTrans.position, botTrans.rotation);
	}

	/// <summary>
	/// Only a ragdolled instance with a manager is removed, and this destroys its parent, so the
	/// object must have one. StopAllCoroutines cancels any pending SelfDrop or StartDropBottle
	/// wait.
	/// </summary>
	private void OnDisable(){
		if(rDolled && sm){
					sm.RemoveSpuge(transform.parent.gameObject);
					Destroy(transform.parent.gameObject);
				}
		StopAllCoroutines();
	}

	void OnEnable(){
		// One enable in ten schedules a self-triggered fall. Otherwise, when there is a bottle,
		// one enable in four hides it and the rest show it, and a shown bottle is set to drop
		// later one time in seven.
		if(Random.Range(0, 10) == 0){
				StartCoroutine(SelfDrop());
			}else{
				if(bottle){
					if(Random.Range(0, 4) == 0){
						bottle.SetActive(false);
					}else{
						bottle.SetActive(true);
						if(Random.Range(0, 7) == 0){
							StartCoroutine(StartDropBottle());
						}
					}
				}
			}
			// OnEnable runs after Awake, so asource is already set; each enable also picks a new
			// random start offset.
			if(!asource.isPlaying){
				asource.Play();
			}
			GetComponent<Animator>().SetBool(anims[Random.Range(0, anims.Length)], true);
			asource.time = Random.Range(0.0f, duration);
	}

	/// <summary>
	/// Unlike ToRagdoll, this sets no twist or swing limits, axes or collision modes, so each joint
	/// keeps the CharacterJoint defaults. Every bone needs a Collider, which is made solid here.
	/// </summary>
	private void CreateRagdoll()
	{

        Destroy(this.GetComponent<Rigidbody>());
		Rigidbody hipRB = hip.AddComponent<Rigidbody>();
		hipRB.mass = mass;
		hipRB.drag = drag;
		hipRB.GetComponent<Collider>().isTrigger = false;

		Rigidbody lThighRB = lThigh.AddComponent<Rigidbody>();
		lThighRB.mass = mass*0.6f;
		CharacterJoint lThighCJ = lThigh.AddComponent<CharacterJoint>();
		lThighCJ.connectedBody = hipRB;
		lThighCJ.enableProjection = true;
		lThighCJ.enablePreprocessing = false;
		lThighRB.drag = drag;
		lThighRB.GetComponent<Collider>().isTrigger = false;

		Rigidbody lKneeRB = lKnee.AddComponent<Rigidbody>();
		lKneeRB.mass = mass*0.6f;
		CharacterJoint lKneeCJ = lKnee.AddComponent<CharacterJoint>();
		lKneeCJ.connectedBody = lThighRB;
		lKneeCJ.enableProjection = true;
		lKneeCJ.enablePreprocessing = false;
		lKneeRB.drag = drag;
		lKneeRB.GetComponent<Collider>().isTrigger = false;

		Rigidbody rThighRB = rThigh.AddComponent<Rigidbody>();
		rThighRB.mass = mass*0.6f;
		CharacterJoint rThighCJ = rThigh.AddComponent<CharacterJoint>();
		rThighCJ.connectedBody = hipRB;
		rThighCJ.enableProjection = true;
		rThighCJ.enablePreprocessing = false;
		rThighRB.drag = drag;
		rThighRB.GetComponent<Collider>().isTrigger = false;
	
		Rigidbody rKneeRB = rKnee.AddComponent<Rigidbody>();
		rKneeRB.mass = mass*0.6f;
		CharacterJoint rKneeCJ = rKnee.AddComponent<CharacterJoint>();
		rKneeCJ.connectedBody = rThighRB;
		rKneeCJ.enableProjection = true;
		rKneeCJ.enablePreprocessing = false;
		rKneeRB.drag = drag;
		rKneeRB.GetComponent<Collider>().isTrigger = false;

		Rigidbody spineRB = spine.AddComponent<Rigidbody>();
		spineRB.mass = mass;
		CharacterJoint spineCJ = spine.AddComponent<CharacterJoint>();
		spineCJ.connectedBody = hipRB;
		spineCJ.enableProjection = true;
		spineCJ.enablePreprocessing = false;
		spineRB.drag = drag;
		spineRB.GetComponent<Collider>().isTrigger = false;

		Rigidbody headRB = head.AddComponent<Rigidbody>();
		headRB.mass = mass*0.4f;
		CharacterJoint headCJ = head.AddComponent<CharacterJoint>();
		headCJ.connectedBody = spineRB;
		headCJ.enableProjection = true;
		headCJ.enablePreprocessing = false;
		headRB.drag = drag;
		headRB.GetComponent<Collider>().isTrigger = false;

		Rigidbody lUparmRB = lUparm.AddComponent<Rigidbody>();
		lUparmRB.mass = mass*0.4f;
		CharacterJoint lUparmCJ = lUparm.AddComponent<CharacterJoint>();
		lUparmCJ.connectedBody = spineRB;
		lUparmCJ.enableProjection = true;
		lUparmCJ.enablePreprocessing = false;
		lUparmRB.drag = drag;
		lUparmRB.GetComponent<Collider>().isTrigger = false;

		Rigidbody lForearmRB = lForearm.AddComponent<Rigidbody>();
		lForearmRB.mass = mass*0.4f;
		CharacterJoint lForearmCJ = lForearm.AddComponent<CharacterJoint>();
		lForearmCJ.connectedBody = lUparmRB;
		lForearmCJ.enableProjection = true;
		lForearmCJ.enablePreprocessing = false;
		lForearmRB.drag = drag;
		lForearmRB.GetComponent<Collider>().isTrigger = false;

		Rigidbody rUparmRB = rUparm.AddComponent<Rigidbody>();
		rUparmRB.mass = mass*0.4f;
		CharacterJoint rUparmCJ = rUparm.AddComponent<CharacterJoint>();
		rUparmCJ.connectedBody = spineRB;
		rUparmCJ.enableProjection = true;
		rUparmCJ.enablePreprocessing = false;
		rUparmRB.drag = drag;
		rUparmRB.GetComponent<Collider>().isTrigger = false;

		Rigidbody rForearmRB = rForearm.AddComponent<Rigidbody>();
		rForearmRB.mass = mass*0.4f;
		CharacterJoint rForearmCJ = rForearm.AddComponent<CharacterJoint>();
		rForearmCJ.connectedBody = rUparmRB;
		rForearmCJ.enableProjection = true;
		rForearmCJ.enablePreprocessing = false;
		rForearmRB.drag = drag;
		rForearmRB.GetComponent<Collider>().isTrigger = false;
	}
}
