/*
 * Declares the plain mutable structs that a test database's records are loaded into: the test
 * project's standard and parameter arrays, one entry per stored run, and each run's curve rows.
 * They carry no behaviour. Loaders fill them and the curve extractor reads them, pairing run
 * entries with curves by list position.
 */
namespace CallaRio.Infrastructure.DbHelper;

/// <summary>
/// The records read from a test database: its parameters, its runs and their curve points.
/// </summary>
public static class PublicStructure
{
    /// <summary>
    /// Being a struct, a copy shares its three arrays with the original, so changing an element
    /// through the copy changes it for both.
    /// </summary>
    public struct TestProjectParam
    {
        public string StandardName;
        public string StandardCode;
        public string TestProjectName;
        public UserAndResultParam[] UserParm;
        public UserAndResultParam[] CalParam;
        public UserAndResultParam[] ResultParm;
    }

    /// <summary>
    /// Elements must be changed in place through the array index. Reading one into a local copies
    /// the struct, and assignments to that copy are lost. The extractor's parameter scope writes
    /// ParamValue this way and restores it afterwards.
    /// </summary>
    public struct UserAndResultParam
    {
        public int Index;
        public int ParamID;
        public string ParamName;
        public string ParamSymbol;
        public string ParamUnit;
        /// <summary>
        /// Held as text even for numbers; the extractor swaps in each specimen's text while it
        /// computes that specimen's channels.
        /// </summary>
        public string ParamValue;
        public int UnitClass;
        public int UnitIndex;
        public float UnitCoeffi;
        public float UnitOffset;
        public int InputType;
        public int ModifyRule;
        public int ModifyType;
        public double ModifyValue;
        /// <summary>
        /// Together with IsShowDot, decides whether a result parameter becomes a dot on a curve: it
        /// does when selected, or when the extraction also asks for disabled parameters.
        /// </summary>
        public bool IsSelected;
        public bool IsShowDot;
        public bool FormatFlag;
        public int FormatValue;
    }

    /// <summary>
    /// Entries are matched to loaded curves by list position, not by SampleNo.
    /// </summary>
    public struct SearchFile
    {
        public string SampleNo;
        public string SpecimenID;
        public string StartTime;
        public string FinishTime;
        public string Filename;
        /// <summary>
        /// Passed to the channel calculation as the specimen's switch point.
        /// </summary>
        public int DeformSwitch;
    }

    public struct CurveInnerStruct
    {
        public string TestNo;
        /// <summary>
        /// The list is a reference, so copies of this struct share the same rows, and rows added
        /// through one copy appear in the other.
        /// </summary>
        public List<CurveInnerData> SampleData;
    }

    /// <summary>
    /// One curve row; each field holds the channel the curve loader maps to it.
    /// </summary>
    public struct CurveInnerData
    {
        public int DeformSwitch;
        /// <summary>
        /// Single precision; the extractor widens these to double, and fPlayTime is the time base
        /// for the derivatives of rate channels.
        /// </summary>
        public float fPlayTime, fLoadValue, fPositionValue, fExtensometerValue, fcmd, fout;
        public float fLoadSpeed, fPositionSpeed, fExtensometerSpeed, fStress, fStrain, fAutoExtensometer;
        public float fVideoExtensometer, fVideoExtensometerH, fBigDeformUpValue, fBigDeformDnValue, fAvgeValue, fComAvge;
        public float fSensorValue3, fSensorValue4, fSensorValue5, fSensorValue6, fSensorValue7, fSensorValue8;
        public float fSensorValue9, fSensorValue10, fSensorValue11, fSensorValue12, fSensorValue13, fSensorValue14;
        public float fSensorValue15, fComSensorValue1, fComSensorValue2, fComSensorValue3, fComSensorValue4, fComSensorValue5;
        public float fComSensorValue6, fComSensorValue7, fComSensorValue8, fComSensorValue9, fComSensorValue10, fExntendDevice1;
        public float fExntendDevice2, fExntendDevice3, fExntendDevice4, fExntendDevice5, fExntendDevice6, fGaugeStrain1;
        public float fGaugeStrain2, fGaugeStrain3, fGaugeStrain4, fGaugeStrain5, fGaugeStrain6, fGaugeStrain7;
        public float fGaugeStrain8, fGaugeStrain9, fGaugeStrain10, fGaugeStrain11, fGaugeStrain12, fGaugeStrain13;
        public float fGaugeStrain14, fGaugeStrain15, fGaugeStrain16, fGaugeStrain17, fMicroValue1, fMicroValue2;
        public float fMicroValue3, fMicroValue4, fMicroValue5, fMicroValue6, fMicroValue7, fMicroValue8;
        public float fMicroValue9, fMicroValue10, fMicroValue11, fMicroValue12, fMicroValue13, fMicroValue14;
        public float fMicroValue15, fMicroValue16, fTemperature1, fTemperature2, fTemperature3, fTemperature4;
        public float fTemperature5, fTemperature6, fTemperature7, fTemperature8, fTemperature9, fTemperature10;
        public float fTemperature11, fTemperature12, fTemperature13, fTemperature14, fTemperature15, fTemperature16;
        public float fTemperature17, fTemperature18, fTemperature19, fTemperature20, fTemperature21, fTemperature22;
        public float fTemperature23, fTemperature24, fTemperature25, fTemperature26, fTemperature27, fTemperature28;
        public float fTemperature29, fTemperature30, fTemperature31, fTemperature32, fTemperature33, fTemperature34;
        public float fTemperature35, fTemperature36, fTemperature37, fTemperature38, fTemperature39, fTemperature40;
        public float fTemperature41, fTemperature42, fTemperature43, fTemperature44, fTemperature45, fTemperature46;
        public float fTemperature47, fTemperature48, fTemperature49, fTemperature50, fTemperature51, fTemperature52;
        public float fTemperature53, fTemperature54, fTemperature55, fTemperature56, fTemperature57, fTemperature58;
        public float fTemperature59, fTemperature60, fTemperature61, fTemperature62, fTemperature63, fTemperature64;
        public float fTemperature65, fTemperature66, fTemperature67, fTemperature68, fTemperature69, fTemperature70;
        public float fTemperature71, fTemperature72, fTemperature73, fTemperature74, fTemperature75, fTemperature76;
        public float fTemperature77, fTemperature78, fTemperature79, fTemperature80;
    }
}
