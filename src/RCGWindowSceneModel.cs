/*
 * Window model passing consultant info plus RCG attribute and originator databases to a scene.
 */
using RandomCaseGeneration;
using UnityEngine;
using UnityEngine.UI;

public class RCGWindowSceneModel : BaseWindowSceneModel
{
	public IConsultantInfo              coreData;
	public RCGAttributesDatabase        rcgAttributesDatabase;
	public RCGOriginatorDatabase        rcgOriginatorDatabase;
}
