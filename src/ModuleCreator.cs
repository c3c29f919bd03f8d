/*
 * Factory that builds the picture-capture module around the module controller it is given.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using System.Windows;


namespace Modules.VoModule
{
    public class ModuleCreator : IModuleCreator
    {
        public IModule CreateModule(IModuleController moduleController)
        {
            return new VoModule(moduleController);
        }
    }
}
