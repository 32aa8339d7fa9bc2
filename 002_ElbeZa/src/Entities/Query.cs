/*
 * Classes for XmlSerializer describing queries. A QuerysInfo root lists QueryInfo entries. Each
 * entry has a name, alias, description, ordering, input and output parameter sets, and optionally
 * a nested procedure that is itself a QueryInfo.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElbeZa.Entities
{
    public class QuerysInfo
    {
        /// <summary>
        /// Each query child element becomes one list entry; there is no wrapper element around
        /// them.
        /// </summary>
        [XmlElement("query")]
        public List<QueryInfo> queryInfoList { get; set; }
    }

    public class QueryInfo
    {
        /// <summary>
        /// type comes from an attribute of the query element, unlike the other members, which are
        /// child elements.
        /// </summary>
        [XmlAttribute("type")]
        public string type { get; set; }

        [XmlElement("name")]
        public string name { get; set; }

        [XmlElement("alias")]
        public string alias { get; set; }

        [XmlElement("description")]
        public string description { get; set; }

        [XmlElement("parameters_in")]
        public Parameters parametersIn { get; set; }

        [XmlElement("parameters_out")]
        public Parameters parametersOut { get; set; }

        /// <summary>
        /// Recursive: the procedure is another QueryInfo, so it can carry its own parameters and
        /// procedure.
        /// </summary>
        [XmlElement("procedure")]
        public QueryInfo procedure { get; set; }

        [XmlElement("order_by")]
        public string orderBy { get; set; }
    }

    public class Parameters
    {
        [XmlElement("parameter")]
        public List<Parameter> parameterList { get; set; }

        /// <summary>
        /// The list starts empty so AddParameter works on a fresh instance; XmlSerializer also
        /// needs this parameterless constructor.
        /// </summary>
        public Parameters()
        {
            parameterList = new List<Parameter>();
        }

        /// <summary>
        /// Appends without checking for duplicate names and leaves key unset.
        /// </summary>
        public void AddParameter(string name, string description, string exampleValue, string type)
        {
            Parameter parameter = new Parameter();
            parameter.name = name;
            parameter.description = description;
            parameter.exampleValue = exampleValue;
            parameter.type = type;

            parameterList.Add(parameter);
        }
    }

    /// <summary>
    /// XmlRoot matters only when a Parameter is serialized alone; inside Parameters the element
    /// name comes from XmlElement("parameter").
    /// </summary>
    [XmlRoot(ElementName = "parameter")]
    public class Parameter
    {
        [XmlElement("name")]
        public string name { get; set; }

        [XmlElement("description")]
        public string description { get; set; }

        [XmlElement("example_value")]
        public string exampleValue { get; set; }

        /// <summary>
        /// type and key are attributes of the parameter element, while name, description and
        /// example_value are child elements.
        /// </summary>
        [XmlAttribute("type")]
        public string type { get; set; }

        [XmlAttribute("key")]
        public string key { get; set; }

    }
}
