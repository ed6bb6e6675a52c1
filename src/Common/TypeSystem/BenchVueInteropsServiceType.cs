/*
 * Maps each InteropsServiceType to and from the text of its Description attribute. It also builds
 * a lookup from service type to application id out of an ArgMap whose keys are those descriptions.
 * FromArgMap converts the nested maps into a sorted list, and the provider then answers lookups
 * from it.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;


namespace Keysight.BenchVue.Common.TypeSystem
{
    public static class InteropsServiceTypeExtensions
    {

        /// <summary>
        /// Reads the attribute from the enum field named by the value's name; a member with no
        /// Description yields an empty string.
        /// </summary>
        public static string ToDescriptionString(this InteropsServiceType val)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : string.Empty;
        }

        /// <summary>
        /// The receiver only makes this an extension and is not used. The result lists every
        /// member's description in Enum.GetValues order, sorted by underlying value, with empty
        /// strings for members that have no description.
        /// </summary>
        public static List<string> GetAllDescriptionString(this InteropsServiceType val)
        {
            List<string> listDescriptions = new List<string>();
            foreach (InteropsServiceType enumValue in Enum.GetValues(typeof(InteropsServiceType)))
                listDescriptions.Add(enumValue.ToDescriptionString());
            return listDescriptions;
        }
        
        /// <summary>
        /// Compares case-insensitively and returns the first member, in value order, whose
        /// description equals the text; throws ArgumentException when none does.
        /// </summary>
        public static InteropsServiceType ToInteropsServiceType(this string value)
        {
            foreach (InteropsServiceType enumValue in Enum.GetValues(typeof(InteropsServiceType)))
                if (String.Compare(enumValue.ToDescriptionString(), value,true) == 0)
                    return enumValue;

            throw new ArgumentException("The string is not a description of the specified enum.");
        }

    }

    public class DefaultInteropsServiceProvider
    {
        SortedList<InteropsServiceType, string> _mapInterops2ApplicationId;
        public DefaultInteropsServiceProvider()
        {
            _mapInterops2ApplicationId = new SortedList<InteropsServiceType, string>();
        }

        public DefaultInteropsServiceProvider(SortedList<InteropsServiceType, string> mapInterops2ApplicationId)
        {
            _mapInterops2ApplicationId = mapInterops2ApplicationId;
        }

        public static DefaultInteropsServiceProvider FromArgMap(ArgMap oArgMap)
        {
            // Stays null when the key is absent. It also stays null when any entry fails to
            // convert, because the catch discards the partly built map.
            DefaultInteropsServiceProvider oDefaultInteropsServiceProvider = null;

            SortedList<InteropsServiceType, string> mapInterops2ApplicationId = new SortedList<InteropsServiceType, string>();
            if (oArgMap.ContainsKey("DefaultInteropsServiceProvider"))
            {
                try
                {
                    // Retrieve the buffer and convert it back into the object
                    ArgMap oInteropsServices = (ArgMap)oArgMap["DefaultInteropsServiceProvider"];
                    foreach (string key in oInteropsServices.Keys)
                    {
                        ArgMap oInteropsService = (ArgMap)oInteropsServices[key];

                        string applicationId = "";
                        // An entry without ApplicationID maps to an empty string rather than being
                        // skipped.
                        if (oInteropsService.ContainsKey("ApplicationID"))
                            applicationId = (string)oInteropsService["ApplicationID"];

                        //Add to the map
                        InteropsServiceType daInteropsService = key.ToInteropsServiceType();
                        // Indexer assignment lets a later key naming the same type, for example
                        // one differing only in case, overwrite the earlier one instead of
                        // throwing.
                        mapInterops2ApplicationId[daInteropsService] = applicationId;
                    }

                    oDefaultInteropsServiceProvider = new DefaultInteropsServiceProvider(mapInterops2ApplicationId);
                }
                catch { }
            }
            return oDefaultInteropsServiceProvider;
        }

        public string GetDefaultApplicationID4InteropsServiceType(InteropsServiceType oInteropType)
        {
            // Returns null for a type that has no mapping.
            if (_mapInterops2ApplicationId.ContainsKey(oInteropType))
                return _mapInterops2ApplicationId[oInteropType];

            return null;
        }
    }
}
