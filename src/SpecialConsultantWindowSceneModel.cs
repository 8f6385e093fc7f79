/*
 * Window model passing a special consultant case and the RCG attribute and originator databases.
 */
using CasesSystem;
using RandomCaseGeneration;


public class SpecialConsultantWindowSceneModel : BaseWindowSceneModel
{
	public SpecialConsultantCase        coreData;
	public RCGAttributesDatabase        rcgAttributesDatabase;
	public RCGOriginatorDatabase        rcgOriginatorDatabase;
}
