/*
 * Converts a Modified Julian Date on the TAI scale to TDT by adding the fixed 32.184 s offset
 * expressed in days.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; namespace Basic_Astrodynamics {
//这个类的功能：处理时间
public class TimeTransformations {
//TAI时转换为TDT时（Date）
public static double TAI2TDT(double MjdTAI)
{
    //MJD(TDT) =MJD(TAI)+32.184/86400
double TAI2TDT =MjdTAI + 32.184 / 86400.0;
 return TAI2TDT;
}
}
}
