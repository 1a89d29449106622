/*
 * Holds one noise analysis result as public fields, which XmlSerializer writes and reads, and the
 * attributes give each array its own element and item names in the XML.
 */
using System;

namespace DmsDiagnostic
{
	[Serializable]
	public class NoiseResultsState
	{
        public string SerialNumber;
		public string SourceFilepath;
		public DateTime SouceFileCreationDate;
		public int NumberOfDMESamples;
		public int IgnoredRowCount;
		public int StartTime;
		public int EndTime;
		public int NoiseMedianLength;
		public float RmsNoiseThreshold;

        /// <summary>
        /// The XML names here, not the field names, must match files already written, so a field
        /// can be renamed freely while changing these names stops older files from loading.
        /// </summary>
        [System.Xml.Serialization.XmlArray("CumulativePoints"),
        System.Xml.Serialization.XmlArrayItem("CumPt", typeof(int))]
        public int[] NoiseCumulativePoints;

        [System.Xml.Serialization.XmlArray("LimitPoints"),
        System.Xml.Serialization.XmlArrayItem("LimPt", typeof(float))]
        public float[] NoiseLimitPoints;

        [System.Xml.Serialization.XmlArray("CountPoints"),
        System.Xml.Serialization.XmlArrayItem("CntPt", typeof(int))]
        public int[] CumulativeCount;

        [System.Xml.Serialization.XmlArray("RingNoisePoints"),
        System.Xml.Serialization.XmlArrayItem("NsPt", typeof(float))]
        public float[] RawRingNoise;
	}
}
