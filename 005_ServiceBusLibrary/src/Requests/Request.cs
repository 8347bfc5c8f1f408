/*
 * Describes an action request addressed by site key, with a string-keyed payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceBusLibrary.Requests
{
    public class Request
    {
        public string banana { get; set; }
        public string SiteKey { get; set; }

        public string Action { get; set; }

        public Dictionary<string, string> Payload { get; set; }

        /// <summary>
        /// Splits Action on slashes and lowercases each part, so Users/Create gives users and
        /// create. A null Action throws.
        /// </summary>
        public List<string> ActionComponents()
        {
            return Action.Split('/').Select(action => action.ToLower()).ToList();
        }

        public string ActionComponents(int index)
        {
            return ActionComponents()[index];
        }
    }
}
