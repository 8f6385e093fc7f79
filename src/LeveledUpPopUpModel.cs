/*
 * Confirmation model carrying display strings for staff, district, levels before and after, and
 * safety points.
 */
using UnityEngine;

public class LeveledUpPopUpModel : GenericConfirmationPopupModel
{
	public string StaffName;
	public string DistrictName;
	public string LevelBefore;
    public string LevelAfter;
    public string SafetyPoints;
}
