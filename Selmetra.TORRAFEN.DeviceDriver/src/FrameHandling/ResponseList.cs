/*
 * Keeps pending responses keyed by their ResponseID and hands incoming parameters to the handler
 * registered for an id.
 */
using System;
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
    public class ResponseList
    {
        private readonly ILogger log = Log.ForContext<ResponseList>();

        private Dictionary<long, ResponseInfo> responseDictionary =
            new Dictionary<long, ResponseInfo>();

        public void Add(ResponseInfo responseInfo)
        {
            BuildingBlocks.Assertion.Assert.NotNull(responseInfo, "ResponseInfo not specified");

            // Dictionary.Add throws if an entry with the same ResponseID is already present, so
            // each id can be registered only once until removed.
            responseDictionary.Add(responseInfo.ResponseID, responseInfo);
        }

        public void Remove(long responseID)
        {
            // Removing an id that is not present does nothing.
            responseDictionary.Remove(responseID);
        }

        /// <summary>
        /// An unknown id makes GetResponse throw, which is caught and logged, so the caller gets
        /// false just as for a missing handler or a handler returning false.
        /// </summary>
        public bool CallResponseHandler(long responseID, Params parameters)
        {
            try
            {
                var ri = GetResponse(responseID);

                if (ri != null && ri.ResponseHandler != null)
                {
                    return ri.ResponseHandler(parameters);
                }
            }
            catch (Exception exception)
            {
                log.Warning(
                    $"Exception '{exception}' caught by '{exception}'");
            }

            return false;
        }

        /// <summary>
        /// Unlike Remove, a missing id is an error here and is raised as ErrorException.
        /// </summary>
        public ResponseInfo GetResponse(long responseID)
        {
            if (responseDictionary.TryGetValue(responseID, out var responseInfo))
            {
                return responseInfo;
            }

            throw new ErrorException($"GetResponse failed :: Response not available: {responseID}");
        }
    }
}
