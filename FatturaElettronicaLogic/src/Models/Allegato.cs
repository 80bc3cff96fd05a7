/*
 * Plain holder for one invoice attachment: its content bytes, description, format, name and
 * compression algorithm, with no behaviour of its own.
 */
namespace FatturaElettronicaLogic.Models
{
    public class Allegato
    {
        public Allegato()
        {
        }

        public string AlgoritmoCompressione { get; set; }
        public byte[] Attachment { get; set; }
        public string DescrizioneAttachment { get; set; }
        public string FormatoAttachment { get; set; }
        public string NomeAttachemnt { get; set; }
    }
}
