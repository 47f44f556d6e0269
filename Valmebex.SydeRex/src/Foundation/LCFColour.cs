/*
 * Pairs each LCFLevelEnum value with a localized display name, its enum name and its integer
 * value. One instance per declared value is kept in a shared observable collection, built once
 * when the type is first used. Display text comes from resource strings for four levels, and any
 * other level yields an empty string.
 */
using Valmebex.SydeRex.Properties;
using Valmebex.SydeRex.Foundation.Indicators;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Valmebex.Utilities;

namespace Valmebex.SydeRex.Foundation
{
  public class LCFColour
  {
    public static ObservableCollection<LCFColour> LCFCollection { get; private set; }

    public LCFLevelEnum LCFlevel;

    public string DisplayName
    {
      get
      {
        return GetDescription(LCFlevel);
      }
    }

    public string ColourName
    {
      get
      {
        return Enum.GetName(typeof(LCFLevelEnum), LCFlevel);
      }
    }

    public int Number
    {
      get
      {
        return (int)LCFlevel;
      }
    }

    static LCFColour()
    {
      LCFCollection = new ObservableCollection<LCFColour>();

      // Enum.GetValues returns values sorted by the unsigned magnitude of their values, so the
      // collection follows that order rather than declaration order.
      foreach (var level in (LCFLevelEnum[])Enum.GetValues(typeof(LCFLevelEnum)))
      {
        LCFCollection.Add(new LCFColour(level));
      }
    }

    public LCFColour(LCFLevelEnum lCFLevelEnum)
    {
      this.LCFlevel = lCFLevelEnum;
    }

    public static string GetDescription(LCFLevelEnum value)
    {
      switch (value)
      {
        case LCFLevelEnum.SteelBlue:
          return Resources.sBlue;
        case LCFLevelEnum.ForestGreen:
          return Resources.sGreen;
        case LCFLevelEnum.Orange:
          return Resources.sOrange;
        case LCFLevelEnum.Red:
          return Resources.sRed;
        default:
          return string.Empty;
      }
    }
  }
}
