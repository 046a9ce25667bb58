/*
 * Declares data-contract types for service-center records and for the parameters of a
 * service-center query. The DataContract and DataMember attributes let a data-contract serializer
 * read and write these types, using each property name as the key. No type here has behaviour;
 * they only carry values between a payload and the code that uses them.
 */
using System;
using System.Runtime.Serialization;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// Each DataMember is serialized under its exact property name, so the lowercase names must
    /// match the keys in the payload. Renaming a property changes the wire format.
    /// </summary>
    [DataContract]
    public class ServiceCenter
    {
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string note { get; set; }
        [DataMember]
        public string street1 { get; set; }
        [DataMember]
        public string street2 { get; set; }
        [DataMember]
        public string city { get; set; }
        [DataMember]
        public string zipCd { get; set; }
        [DataMember]
        public string state { get; set; }
        [DataMember]
        public string countryCd { get; set; }
        [DataMember]
        public string country { get; set; }
        /// <summary>
        /// Numeric members left absent from a payload keep the double default of 0.
        /// </summary>
        [DataMember]
        public double latitude { get; set; }
        [DataMember]
        public double longitude { get; set; }
        [DataMember]
        public double distance { get; set; }
        [DataMember]
        public string phone { get; set; }
        [DataMember]
        public string url { get; set; }
        [DataMember]
        public string email { get; set; }
        [DataMember]
        public string whDesc { get; set; }
    }

    /// <summary>
    /// Inherits every ServiceCenter member and adds four more. Because the base class is also a
    /// DataContract, its members are serialized along with these.
    /// </summary>
    [DataContract]
    public class ServiceCenterExtension:ServiceCenter
    {
        [DataMember]
        public string index { get; set; }
        [DataMember]
        public string unit { get; set; }
        [DataMember]
        public bool IsShowPhone { get; set; }
        [DataMember]
        public bool IsShowZip { get; set; }
    }

    /// <summary>
    /// Properties here are PascalCase, so the keys of this contract differ in casing from those of
    /// ServiceCenter. Unset ints and doubles stay 0 and unset strings stay null.
    /// </summary>
    [DataContract]
    public class ServiceCentersParameters
    {
        [DataMember]
        public string UseCase { get; set; }
        /// <summary>
        /// Declared as a string, so the value's date format is up to whoever fills it.
        /// </summary>
        [DataMember]
        public string DateTime { get; set; }
        [DataMember]
        public string Offset { get; set; }
        [DataMember]
        public int UseRequestTime { get; set; }
        [DataMember]
        public long PrevSeq { get; set; }
        [DataMember]
        public string ProductLine { get; set; }
        [DataMember]
        public string Language { get; set; }
        [DataMember]
        public string CountryCd { get; set; }
        [DataMember]
        public int ProductNameOID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public double Latitude { get; set; }
        [DataMember]
        public double Longitude { get; set; }
        [DataMember]
        public string FilterValueCdgroup { get; set; }
        [DataMember]
        public int NbMax { get; set; }
        [DataMember]
        public int Radius { get; set; }
    }
}
