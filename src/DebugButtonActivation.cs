/*
 * Switches its own GameObject off as soon as Unity wakes the component.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

public class DebugButtonActivation : MonoBehaviour {

	private void Awake () {
		// Awake runs before Start, so the object begins the scene inactive.
		this.gameObject.SetActive (false);
	}
}
