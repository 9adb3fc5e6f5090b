using Microsoft.Office.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Serializers;
using System;
using System.Threading.Tasks;

//We define a delegate here
//We can define a general delegate

internal delegate void f<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, ref T4 arg4);
//In this delegate, we also need a return value to set the name or value
internal delegate TResult g<T1, T2, T3, T4, TResult>(T1 arg1, T2 arg2, T3 arg3, ref T4 arg4);

namespace Project_and_RenriVio_Synch.Extension
{
    /// <summary>
    /// Holds the data shapes exchanged with the planning service.
    /// </summary>
    class RenriVioObject
    {
        public RenriVioObject()
        {

        }

        /// <summary>
        /// Work Type Class used in RenriVio
        /// </summary>
        public class RenriVioWorkType
        {
            public string WorkTypeId { get; set; }
            public string Name { get; set; }
            public ListType ListType { get; set; }
        }

        /// <summary>
        /// The kind of list a work type belongs to; Unknown covers values that fit no other member.
        /// </summary>
        public enum ListType
        {
            Task,
            Backlog,
            Unknown,
            CustomList,
        }
    }

}
