/*
 * On Start, hands each ToRagdollSpuge below it this manager and lists the spuge's parent figure;
 * RemoveSpuge drops a figure from that list.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpugeManager : MonoBehaviour
{
	public List<GameObject> spuges = new List<GameObject>();

	private void Start(){
		foreach(ToRagdollSpuge spuge in GetComponentsInChildren<ToRagdollSpuge>()){
			spuge.SetSpugeManager(this);
			spuges.Add(spuge.transform.parent.gameObject);
		}
	}

	public void RemoveSpuge(GameObject spuge){
		spuges.Remove(spuge);
	}
}
