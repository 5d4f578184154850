/*
 * Declares three public enums for the link type, where calculations run and sensor range. Only
 * Ranges gives explicit values; the others number from zero.
 */
namespace GyroSensorAPI_space
{
    //! Protocol types
    public enum CommsType 
    {
        Serial_COM,
        ThirtyTwoFeet,
        ISerial_COM,
        IThirtyTwoFeet,
        iSenHub,
        IiSenHub
    };
    
    //! Calculation modes
    public enum CalculationMode
    {
        Calculation_None,
        Calculation_On_Client,
        Calculation_On_Sensor,
    };
    
    //! Accelerometer ranges
    public enum Ranges
    {
        /// <summary>
        /// Range_None = 0 is also the value of a default-initialized Ranges field.
        /// </summary>
        Range_None = 0,
        Range_12_G = 1,
        Range_4_G = 2, 
        Range_2000_D = 3,
        Range_450_D = 4
    };
}
