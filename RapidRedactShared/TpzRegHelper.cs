/*
 * Reads and writes Trapeze colour, colour-type, compression-method and measurement-unit enum
 * settings in the registry. Each enum is converted to an int and handed to the inherited GetInt
 * and SetInt helpers. Each getter also passes its default as an int, so the result is whatever
 * integer comes back, cast to the enum. The single-name and name-array overloads differ only in
 * which GetInt or SetInt overload receives the names.
 */
using Microsoft.Win32;
using System.Windows;
using Microsoft.Win32;
using System.Security.Principal;

using OCL_Trapeze;
using OCL_Persist;

namespace RapidRedact {
    public class TpzRegHelper : RegistryHelper {

        /// <summary>
        /// The int from GetInt is cast straight to TrapezeColour with no range check, so a stored
        /// number outside the enum's named values still comes back as that number.
        /// </summary>
        public static TrapezeColour GetColour( string valueName, string subKeyPath, TrapezeColour defaultValue ) {

            return (TrapezeColour)GetInt( valueName, subKeyPath, (int)defaultValue);
        }

        public static TrapezeColour GetColour( string[] valueNames, string subKeyPath, TrapezeColour defaultValue ) {

            return (TrapezeColour)GetInt( valueNames, subKeyPath, (int)defaultValue);
        }

        public static void SetColour( TrapezeColour value, string valueName, string subKeyPath ) {
            SetInt( (int)value, valueName, subKeyPath);
        }

        public static void SetColour( TrapezeColour value, string[] valueNames, string subKeyPath ) {
            SetInt( (int)value, valueNames, subKeyPath);
        }

        public static ColourType GetColourType( string valueName, string subKeyPath, ColourType defaultValue) {

            // The cast through byte keeps only the low eight bits in the default unchecked
            // context, so a stored 258 reads back as ColourType value 2. The other byte-cast
            // getters below narrow their values the same way.
            return (ColourType)(byte)GetInt( valueName, subKeyPath, (int)defaultValue);
        }

        public static ColourType GetColourType( string[] valueNames, string subKeyPath, ColourType defaultValue) {

            return (ColourType)(byte)GetInt( valueNames, subKeyPath, (int)defaultValue);
        }

        /// <summary>
        /// Writes the enum's full int value, although the getters narrow it through byte when
        /// reading it back.
        /// </summary>
        public static void SetColourType( ColourType value, string valueName, string subKeyPath ) {
            SetInt( (int)value, valueName, subKeyPath);
        }

        public static void SetColourType( ColourType value, string[] valueNames, string subKeyPath ) {
            SetInt( (int)value, valueNames, subKeyPath);
        }

        public static CompressionMethod GetCompressionMethod( string valueName, string subKeyPath, CompressionMethod defaultValue) {

            return (CompressionMethod)(byte)GetInt( valueName, subKeyPath, (int)defaultValue);
        }

        public static CompressionMethod GetCompressionMethod( string[] valueNames, string subKeyPath, CompressionMethod defaultValue) {

            return (CompressionMethod)(byte)GetInt( valueNames, subKeyPath, (int)defaultValue);
        }

        public static void SetCompressionMethod( CompressionMethod value, string valueName, string subKeyPath ) {
            SetInt( (int)value, valueName, subKeyPath);
        }

        public static void SetCompressionMethod( CompressionMethod value, string[] valueNames, string subKeyPath ) {
            SetInt( (int)value, valueNames, subKeyPath);
        }


        /// <summary>
        /// Measurement units have only a single-name getter and setter, and the value is narrowed
        /// through byte as ColourType is.
        /// </summary>
        public static MeasurementUnits GetMeasurementUnit( string valueName, string subKeyPath, MeasurementUnits defaultValue) {

            return (MeasurementUnits)(byte)GetInt( valueName, subKeyPath, (int)defaultValue);
        }

        public static void SetMeasurementUnit( MeasurementUnits value, string valueName, string subKeyPath ) {
            SetInt( (int)value, valueName, subKeyPath);
        }

    }

}
