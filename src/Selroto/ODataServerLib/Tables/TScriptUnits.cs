namespace ODataServerLib.Tables
{
    using System;

    /// <summary>
    /// The columns of table t_script_units, as the service's data model (Container.cs) declares them.
    /// </summary>
    public class TScriptUnits
    {
        public string unitname { get; set; }
        public string content { get; set; }
        public string file_hash { get; set; }
        public string created_by { get; set; }
        public DateTime? created_date { get; set; }
        public string modified_by { get; set; }
        public DateTime? modified_date { get; set; }
    }
}
