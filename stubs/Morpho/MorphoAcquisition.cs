// Stand-in for the Morpho acquisition SDK (a fingerprint reader: a device, not rebuilt here).
// Only the members LeitoLM calls. What the reader sees comes from settings on this machine:
//   MORPHO_LEITORES  names of the connected readers, separated by commas (unset or empty: none,
//                    GetConnectedDevices returns null; commas alone, e.g. ",": the reader
//                    component is there with no device plugged in, an empty list);
//   MORPHO_DEDO      path of a file whose bytes are the template read from the finger on the
//                    reader (no such file: the enrolment ends in MORPHOERR_TIMEOUT).
using System;
using System.IO;

namespace Morpho.MorphoAcquisition
{
    public enum DeviceType { Usb }

    public enum ErrorCodes { MORPHO_OK, MORPHOERR_TIMEOUT, MORPHOERR_NO_SERVER, MORPHOERR_MUCH_IMAGE_ATTEMPT, MORPHOERR_CORRUPTED_STREAM }

    public enum CoderAlgorithm { MORPHO_PK_STD_SAGEM }

    public enum TemplateFormat { MORPHO_PK_PK_COMP_V2_NO_MORPHOHYBRID }

    public enum SecurityLevel { MORPHO_NORMAL_SEC_LEVEL }

    public class EnrollResult
    {
        public ErrorCodes Status { get; set; }
        public byte[] Template { get; set; }
    }

    public class MorphoAcquisitionComponent
    {
        public MorphoAcquisitionComponent() { }

        public MorphoAcquisitionComponent(DeviceType type) { }

        public string DeviceName { get; set; }
        public CoderAlgorithm CoderAlgorithm { get; set; }
        public TemplateFormat TemplateFormat { get; set; }
        public SecurityLevel SecurityLevel { get; set; }
        public bool JuvenileMode { get; set; }
        public int LiveQualityThreshold { get; set; }
        public bool RetryAcquisition { get; set; }
        public bool AcceptBadQualityEnrollment { get; set; }
        public bool ShowLiveQualityBar { get; set; }
        public bool ShowLiveQualityThreshold { get; set; }
        public int Timeout { get; set; }
        public int TimeoutQualityCoder { get; set; }
        public bool LiveImage { get; set; }
        public bool Consolidation { get; set; }

        public void SetCulture(string culture) { }

        public DeviceType[] CheckAvailableComponents()
        {
            return new[] { DeviceType.Usb };
        }

        public string[] GetConnectedDevices()
        {
            string leitores = Environment.GetEnvironmentVariable("MORPHO_LEITORES");
            if (string.IsNullOrEmpty(leitores))
                return null;
            return leitores.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public EnrollResult RunEnroll()
        {
            string dedo = Environment.GetEnvironmentVariable("MORPHO_DEDO");
            if (string.IsNullOrEmpty(dedo) || !File.Exists(dedo))
                return new EnrollResult { Status = ErrorCodes.MORPHOERR_TIMEOUT };
            return new EnrollResult { Status = ErrorCodes.MORPHO_OK, Template = File.ReadAllBytes(dedo) };
        }
    }
}
