/*
 * Four API operations for online races: listing them, fetching one race with its riders,
 * registering or unregistering the user, and reading the server's clock. Each one gives its path,
 * its HTTP method where it differs from the default, its query parameters and how the JSON answer
 * becomes its result. Turning race JSON into objects is left to the race factory.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.OnlineRace
{
    /// <summary>
    /// The online races the user can see: scheduled, running and finished ones.
    /// </summary>
    public class dravivioApiOperationGetOnlineRaces : dravivioApiOperation<List<dravivioOnlineRace>>
    {
        public dravivioApiOperationGetOnlineRaces(dravivioUser loggedUser) : base(loggedUser)
        {
        }

        protected override string MethodUri
        {
            get { return "/ride/list"; }
        }

        protected override List<dravivioOnlineRace> ParseResultArray(JArray jsonArray)
        {
            // Each element of the answer array is turned into a race by the factory's ParseRace.
            return dravivioJsonConvertor.ParseList(jsonArray, dravivioOnlineRaceFactory.ParseRace);
        }
    }

    /// <summary>
    /// One online race with its riders.
    /// </summary>
    public class dravivioApiOperationGetOnlineRace : dravivioApiOperation<dravivioOnlineRace>
    {
        private readonly int id;

        public dravivioApiOperationGetOnlineRace(dravivioUser loggedUser, int id) : base(loggedUser)
        {
            this.id = id;
        }

        protected override string MethodUri
        {
            get { return "/ride/detail"; }
        }

        protected override void SetUpParameters()
        {
            // The race id is formatted by the JSON convertor, the same way as for the
            // registration.
            parameters.Add(new QueryParameter("id", dravivioJsonConvertor.Format(id)));
        }

        protected override dravivioOnlineRace ParseResult(JObject json)
        {
            return dravivioOnlineRaceFactory.ParseRace(json);
        }
    }

    /// <summary>
    /// Registers the user to an online race (with its password when it has one), or unregisters him.
    /// </summary>
    public class dravivioApiOperationOnlineRaceRegistration : dravivioApiOperation
    {
        private readonly int id;
        private readonly bool register;
        private readonly string password;

        public dravivioApiOperationOnlineRaceRegistration(dravivioUser loggedUser, int id, bool register, string password = null) : base(loggedUser)
        {
            this.id = id;
            this.register = register;
            this.password = password;
        }

        protected override HttpMethod HttpMethod
        {
            // One path serves both directions: POST registers the user, DELETE unregisters him.
            get { return register ? HttpMethod.Post : HttpMethod.Delete; }
        }

        protected override string MethodUri
        {
            get { return "/ride/registration"; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("id", dravivioJsonConvertor.Format(id)));
            // The password is sent only when it is non-empty, so null and "" both leave it out; an
            // unregistration passes none by default.
            if (!string.IsNullOrEmpty(password))
                parameters.Add(new QueryParameter("password", password));
        }
    }

    /// <summary>
    /// The server's time (UTC), to start the races at the same moment on every computer.
    /// </summary>
    public class dravivioApiOperationGetServerTime : dravivioApiOperation<DateTime>
    {
        public dravivioApiOperationGetServerTime(dravivioUser loggedUser) : base(loggedUser)
        {
        }

        protected override string MethodUri
        {
            get { return "/server/time"; }
        }

        protected override DateTime ParseResult(JObject json)
        {
            // Read from the "time" field without toLocal: true, unlike the race start time.
            return json.GetDateTime("time");
        }
    }
}
