// Stand-in for the FatturaElettronica document library, which NuGet does not serve here: only the
// members that FatturaElettronicaLogic reads, and a Validate() whose rules check them.
using FatturaElettronica.Common;
using FluentValidation;
using FluentValidation.Results;
using System;
using System.Collections.Generic;

namespace FatturaElettronica
{
    /// <summary>
    /// A FatturaPA document: one header and one or more bodies.
    /// </summary>
    public class Fattura
    {
        public FatturaElettronicaHeader FatturaElettronicaHeader { get; } = new FatturaElettronicaHeader();
        public List<FatturaElettronicaBody> FatturaElettronicaBody { get; } = new List<FatturaElettronicaBody>();

        /// <summary>
        /// Validate in this stub applies only the few rules of FatturaValidator below, on the
        /// handful of members declared here. The real library's validation checks far more of the
        /// FatturaPA rules, so a document that passes here can still fail with the real one.
        /// </summary>
        public ValidationResult Validate()
        {
            return new FatturaValidator().Validate(this);
        }
    }

    public class FatturaElettronicaHeader
    {
        public DatiTrasmissione DatiTrasmissione { get; } = new DatiTrasmissione();
        public Soggetto CedentePrestatore { get; } = new Soggetto();
        public Soggetto CessionarioCommittente { get; } = new Soggetto();
    }

    public class DatiTrasmissione
    {
        public string FormatoTrasmissione { get; set; }
    }

    /// <summary>
    /// Seller (CedentePrestatore) or buyer (CessionarioCommittente).
    /// </summary>
    public class Soggetto
    {
        public DatiAnagrafici DatiAnagrafici { get; } = new DatiAnagrafici();
    }

    public class DatiAnagrafici
    {
        public IdFiscaleIVA IdFiscaleIVA { get; } = new IdFiscaleIVA();
        public DenominazioneNomeCognome Anagrafica { get; } = new DenominazioneNomeCognome();
    }

    public class IdFiscaleIVA
    {
        public string IdCodice { get; set; }
    }

    public class FatturaElettronicaBody
    {
        public DatiGenerali DatiGenerali { get; } = new DatiGenerali();
        public List<Allegati> Allegati { get; } = new List<Allegati>();
    }

    public class DatiGenerali
    {
        public DatiGeneraliDocumento DatiGeneraliDocumento { get; } = new DatiGeneraliDocumento();
    }

    public class DatiGeneraliDocumento
    {
        public string TipoDocumento { get; set; }
        public DateTime Data { get; set; }
        public string Numero { get; set; }
    }

    /// <summary>
    /// An attachment of a body; only how many there are is read.
    /// </summary>
    public class Allegati
    {
    }

    public class FatturaValidator : AbstractValidator<Fattura>
    {
        public FatturaValidator()
        {
            RuleFor(f => f.FatturaElettronicaHeader.DatiTrasmissione.FormatoTrasmissione)
                .Must(v => v == "FPA12" || v == "FPR12").WithErrorCode("00001").WithMessage("Il formato di trasmissione deve essere FPA12 o FPR12");
            RuleFor(f => f.FatturaElettronicaHeader.CedentePrestatore).SetValidator(new SoggettoValidator());
            RuleFor(f => f.FatturaElettronicaHeader.CessionarioCommittente).SetValidator(new SoggettoValidator());
            RuleFor(f => f.FatturaElettronicaBody).NotEmpty().WithErrorCode("00004").WithMessage("La fattura non ha un corpo");
            RuleForEach(f => f.FatturaElettronicaBody).ChildRules(body =>
            {
                body.RuleFor(b => b.DatiGenerali.DatiGeneraliDocumento.Numero).NotEmpty().WithErrorCode("00005").WithMessage("Manca il numero del documento");
                body.RuleFor(b => b.DatiGenerali.DatiGeneraliDocumento.Data).NotEqual(default(DateTime)).WithErrorCode("00006").WithMessage("Manca la data del documento");
                body.RuleFor(b => b.DatiGenerali.DatiGeneraliDocumento.TipoDocumento).Matches("^TD[0-9]{2}$").WithErrorCode("00007").WithMessage("Il tipo documento deve essere un codice TDnn");
            });
        }
    }

    public class SoggettoValidator : AbstractValidator<Soggetto>
    {
        public SoggettoValidator()
        {
            RuleFor(s => s.DatiAnagrafici.IdFiscaleIVA.IdCodice).NotEmpty().WithErrorCode("00002").WithMessage("Manca la partita IVA");
            RuleFor(s => s.DatiAnagrafici.Anagrafica)
                .Must(a => !string.IsNullOrEmpty(a.Denominazione) || !string.IsNullOrEmpty(a.CognomeNome)).WithErrorCode("00003").WithMessage("Manca la denominazione o il cognome e nome");
        }
    }
}

namespace FatturaElettronica.Common
{
    /// <summary>
    /// A company name, or the surname and name of a person.
    /// </summary>
    public class DenominazioneNomeCognome
    {
        public string Denominazione { get; set; }
        public string CognomeNome { get; set; }
    }
}
