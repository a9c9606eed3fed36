using Microsoft.Win32;
using System.Windows;
using Microsoft.Win32;
using System.Security.Principal;

using OCL_Trapeze;
using OCL_Persist;

namespace RapidRedact {
    public class TpzRegHelper : RegistryHelper {

        public static TrapezeColour GetColour( string valueName, string subKeyPath, TrapezeColour defaultValue ) {

            int val = (int)defaultValue;

            return (TrapezeColour)GetInt( valueName, subKeyPath, val);
        }

        public static TrapezeColour GetColour( string[] valueNames, string subKeyPath, TrapezeColour defaultValue ) {

            int val = (int)defaultValue;

            return (TrapezeColour)GetInt( valueNames, subKeyPath, val);
        }

        public static void SetColour( TrapezeColour value, string valueName, string subKeyPath ) {
            SetInt( (int)value, valueName, subKeyPath);
        }

        public static void SetColour( TrapezeColour value, string[] valueNames, string subKeyPath ) {
            SetInt( (int)value, valueNames, subKeyPath);
        }

        public static ColourType GetColourType( string valueName, string subKeyPath, ColourType defaultValue) {

            int val = (int)defaultValue;

            return (ColourType)(byte)GetInt( valueName, subKeyPath, val);
        }

        public static ColourType GetColourType( string[] valueNames, string subKeyPath, ColourType defaultValue) {

            int val = (int)defaultValue;

            return (ColourType)(byte)GetInt( valueNames, subKeyPath, val);
        }

        public static void SetColourType( ColourType value, string valueName, string subKeyPath ) {
            SetInt( (int)value, valueName, subKeyPath);
        }

        public static void SetColourType( ColourType value, string[] valueNames, string subKeyPath ) {
            SetInt( (int)value, valueNames, subKeyPath);
        }

        public static CompressionMethod GetCompressionMethod( string valueName, string subKeyPath, CompressionMethod defaultValue) {

            int val = (int)defaultValue;

            return (CompressionMethod)(byte)GetInt( valueName, subKeyPath, val);
        }

        public static CompressionMethod GetCompressionMethod( string[] valueNames, string subKeyPath, CompressionMethod defaultValue) {

            int val = (int)defaultValue;

            return (CompressionMethod)(byte)GetInt( valueNames, subKeyPath, val);
        }

        public static void SetCompressionMethod( CompressionMethod value, string valueName, string subKeyPath ) {
            SetInt( (int)value, valueName, subKeyPath);
        }

        public static void SetCompressionMethod( CompressionMethod value, string[] valueNames, string subKeyPath ) {
            SetInt( (int)value, valueNames, subKeyPath);
        }


        public static MeasurementUnits GetMeasurementUnit( string valueName, string subKeyPath, MeasurementUnits defaultValue) {

            int val = (int)defaultValue;

            return (MeasurementUnits)(byte)GetInt( valueName, subKeyPath, val);
        }

        public static void SetMeasurementUnit( MeasurementUnits value, string valueName, string subKeyPath ) {
            SetInt( (int)value, valueName, subKeyPath);
        }

    }

}
