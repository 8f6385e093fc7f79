/*
 * Confirmation model adding a sector ID and its teaser configuration.
 */
using UnityEngine;

public class SectorLockedInfoPopUpModel : GenericConfirmationPopupModel
{
    public int SectorID;
    public DistrictInfo.SectorTeaserConfiguration SectorTeaserConfig;
}
