/*
 * Balance data for upgrades in one district: for each sector, keyed by full sector ID, the prices
 * and currency types of its upgrade alternatives.
 */
using System;
using System.Collections.Generic;


public class SectorUpgradeConfigDefinition
{
  public String DistrictID;
  public List<SectorUpgradeConfiguration> UpgradeConfiguration;
  
  public class SectorUpgradeConfiguration
  {
    public String SectorFullID;
    public List<Int32> UpgradeAlternativePrice;
    public List<ECurrencyTypes> UpgradeAlternativePriceType;
  }
}
