/*
 * Holds a single public string field, _id, with no behaviour.
 */
using Newtonsoft.Json;
using CoreUtils.Common;

namespace PCSuitLibary.DataStruct
{
    public class IDAttribute
    {
        public string _id;
    }
}
