/*
 * Exposes the data service's action list to the host and accepts named query and non-query
 * actions. Every action name currently falls to the default branch, so queries return 0 or an
 * empty string and non-query actions do nothing.
 */
using System;
using FenviZo.Plugin.Model;
using FenviZo.Shared.Interfaces;
using Thorlabs.PluginInterfaces;

namespace FenviZo.Plugin.Plugin
{
    public class EXULUSSDK : DeviceSDK
    {
        private EXULUSDataService dataService;

        public EXULUSSDK(EXULUSDataService dataService)
        {
            this.dataService = dataService;
        }

        public override string GetActions()
        {
            // The list comes from the static GetActions over the base type, so it is the same for
            // the SE and HD services.
            return EXULUSDataService.GetActions(typeof(EXULUSDataService));
        }

        public override void InvokeQueryAction(string actionName, out double returnValue)
        {
            // Set before the try so the out value is defined even if the body throws.
            returnValue = 0;
            try
            {
                switch (actionName)
                {
                    default:
                        returnValue = 0;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        public override void InvokeQueryAction(string actionName, out string returnValue)
        {
            switch (actionName)
            {
                default:
                    returnValue = "";
                    break;
            }
        }

        public override void InvokeNonQueryAction(string actionName, double paramValue)
        {
            try
            {
                switch (actionName)
                {
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        public override void InvokeNonQueryAction(string actionName, string strParams)
        {
            switch (actionName)
            {
                default:
                    break;
            }
        }
    }
}
