/*
 * Wraps the Morpho acquisition component to detect a fingerprint reader and to enroll one finger,
 * returning the template as a hex string. Both public methods repeat the same probe: construct a
 * default component to list the available component types, rebuild it on the first type, then
 * require at least one connected device. CapturarBio then binds the first connected device,
 * applies the fixed settings from ConfiguraComponente and runs an enrollment. It turns each
 * failing status into an exception whose text comes from Utils.ResolveResString, so messages
 * follow the language held in Utils.idioma.
 */
using System;
using Morpho.MorphoAcquisition;

namespace BriraTro
{
    public class LeitoLM
    {
        /// <summary>
        /// Returns the name of the first available component type once a connected device is
        /// confirmed; if either list is null or empty it throws with message 3, so any returned
        /// value means a reader was found.
        /// </summary>
        public static string VerificaDispositivos()
        {
            DeviceType[] aAvailableTypes;
            var mMorphoAcquisitionComponent = new MorphoAcquisitionComponent();

            aAvailableTypes = mMorphoAcquisitionComponent.CheckAvailableComponents();

            if ((aAvailableTypes == null) || (0 == aAvailableTypes.Length))
            {
                throw new Exception(Utils.ResolveResString(3));
            }

            // Create the component   
            mMorphoAcquisitionComponent = new MorphoAcquisitionComponent(aAvailableTypes[0]);

            //Verificar se existe um dispositivo de captura conectado ao PC
            var aConnectedDevices = mMorphoAcquisitionComponent.GetConnectedDevices();
            if ((aConnectedDevices == null) || (0 == aConnectedDevices.Length))
            {
                throw new Exception(Utils.ResolveResString(3));
            }

            // aAvailableTypes is known to be non-empty here, so the loop returns on its first pass
            // with aAvailableTypes[0] as text.
            foreach (DeviceType aType in aAvailableTypes)
            {
                return aType.ToString ();
            }
            throw new Exception(Utils.ResolveResString(3));
        }

        /// <summary>
        /// Each call performs one full enrollment on the first connected device; Program calls it
        /// twice to get two templates for the same user.
        /// </summary>
        public static string CapturarBio()
        {
            var mMorphoAcquisitionComponent = new MorphoAcquisitionComponent();
            DeviceType[] aAvailableTypes;

            aAvailableTypes = mMorphoAcquisitionComponent.CheckAvailableComponents();

            if ((aAvailableTypes == null) || (0 == aAvailableTypes.Length))
            {
                throw new Exception(Utils.ResolveResString(4));
            }

            // Create the component   
            mMorphoAcquisitionComponent = new MorphoAcquisitionComponent(aAvailableTypes[0]);

            //Verificar se existe um dispositivo de captura conectado ao PC
            var aConnectedDevices = mMorphoAcquisitionComponent.GetConnectedDevices();
            if ((aConnectedDevices == null) || (0 == aConnectedDevices.Length))
            {
                throw new Exception(Utils.ResolveResString(5));
            }

            // Seta o nome do dispositivo que será utilizado
            mMorphoAcquisitionComponent.DeviceName = aConnectedDevices[0];

            // Configura o componente. Detalhes da configuraçãoabaixo.
            ConfiguraComponente(ref mMorphoAcquisitionComponent);
            // Runs after ConfiguraComponente so the timeout, quality and culture settings apply to
            // this enrollment.
            var aEnrollResult = mMorphoAcquisitionComponent.RunEnroll();

            if (aEnrollResult == null)
            {
                throw new Exception(Utils.ResolveResString(4));
            }
            // Specific statuses map to messages 6 to 9, and any other non-OK status falls through
            // to message 10; a null result uses message 4, the same as a missing component.
            if (aEnrollResult.Status == ErrorCodes.MORPHOERR_TIMEOUT)
            {
                throw new Exception(Utils.ResolveResString(6));
            }

            if (aEnrollResult.Status == ErrorCodes.MORPHOERR_NO_SERVER)
            {
                throw new Exception(Utils.ResolveResString(7));
            }
            if (aEnrollResult.Status == ErrorCodes.MORPHOERR_MUCH_IMAGE_ATTEMPT)
            {
                throw new Exception(Utils.ResolveResString(8));
            }
            if (aEnrollResult.Status == ErrorCodes.MORPHOERR_CORRUPTED_STREAM)
            {
                throw new Exception(Utils.ResolveResString(9));
            }
            if (aEnrollResult.Status != ErrorCodes.MORPHO_OK)
            {
                throw new Exception(Utils.ResolveResString(10));
            }
            // The template is copied into a zero-filled 256-byte buffer, so the returned string is
            // always 512 hex digits; a 200-byte template ends in 112 zero characters. Array.Copy
            // throws ArgumentException if the template is longer than 256 bytes.
            byte[] teste = new byte[256];
            Array.Copy( aEnrollResult.Template, teste, aEnrollResult.Template.Length);

            return BitConverter.ToString(teste).Replace("-", "");
        }

        /// <summary>
        /// Applies fixed settings in place; the culture is always pt-PT, whatever Utils.idioma
        /// holds.
        /// </summary>
        private static void ConfiguraComponente(ref MorphoAcquisitionComponent AcqComponent)
        {
            
            AcqComponent.CoderAlgorithm = CoderAlgorithm.MORPHO_PK_STD_SAGEM;
            AcqComponent.TemplateFormat = TemplateFormat.MORPHO_PK_PK_COMP_V2_NO_MORPHOHYBRID;
            AcqComponent.JuvenileMode = false;
            AcqComponent.LiveQualityThreshold = 60;
            AcqComponent.RetryAcquisition = true;
            AcqComponent.AcceptBadQualityEnrollment = false;
            AcqComponent.ShowLiveQualityBar = false;
            AcqComponent.ShowLiveQualityThreshold = false;
            AcqComponent.Timeout = 15;
            AcqComponent.TimeoutQualityCoder = 500;
            AcqComponent.SecurityLevel = SecurityLevel.MORPHO_NORMAL_SEC_LEVEL;
            AcqComponent.LiveImage = true;
            AcqComponent.SetCulture("pt-PT");
            AcqComponent.Consolidation = true;
        }
    }
}
