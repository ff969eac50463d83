/*
 * Holds one job record as a flat set of nullable columns. Alongside these are fields for the job's
 * current and next status, any survey tied to a status change, and the repair location.
 * CustomerLocationRO carries lists of JobAdmin, and each JobAdmin carries its own
 * JobAdminStatusHistory entries and JobStatus survey links. The types hold data only: nothing here
 * computes or checks their values, so consistency between related fields depends on whoever fills
 * them.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class JobAdmin
    {
        /// <summary>
        /// Only StatusHistories and PendingSurveyLinks are created here; StatusTitles and
        /// StatusCodes stay null until assigned, so readers must check them before enumerating.
        /// </summary>
        public JobAdmin()
        {
            StatusHistories = new List<JobAdminStatusHistory>();
            PendingSurveyLinks = new List<JobStatus>();
        }

        public List<JobAdminStatusHistory> StatusHistories { get; set; }
        /// <summary>
        /// Almost every column is nullable, so an absent value is null rather than zero, an empty
        /// string or DateTime.MinValue. Readers need HasValue or null checks, and arithmetic on two
        /// of the nullable decimals yields null when either is null: CostBl 100 plus a null CostRl
        /// gives null, not 100.
        /// </summary>
        public long? LocationId { get; set; }
        public DateTime? InsertDate { get; set; }
        public long? PrimaryKey { get; set; }
        public long? Estno { get; set; }
        /// <summary>
        /// Identifiers here do not share one type: Ro is a decimal, Estno a long, and Po, EraRo and
        /// Filenum are strings.
        /// </summary>
        public decimal? Ro { get; set; }
        public string? Fleet { get; set; }
        public string? Name { get; set; }
        public string? Ncontact { get; set; }
        public string? Salute { get; set; }
        public string? Address { get; set; }
        public string? Address2 { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? Zip { get; set; }
        public string? Phone { get; set; }
        public string? Bphone { get; set; }
        public string? Beeper { get; set; }
        public string? Cellular { get; set; }
        /// <summary>
        /// Year and Mileage (like MileageOut further down) are strings, so sorting or comparing
        /// them works on text, where "9" orders after "10".
        /// </summary>
        public string? Year { get; set; }
        public string? Make { get; set; }
        public string? Model { get; set; }
        public string? Color { get; set; }
        public string? Paintcode { get; set; }
        public string? Style { get; set; }
        public string? Vin { get; set; }
        public string? Prod { get; set; }
        public string? Mileage { get; set; }
        public string? License { get; set; }
        public string? Options { get; set; }
        public string? Ifleet { get; set; }
        public string? Company { get; set; }
        public string? Iaddress { get; set; }
        public string? Iaddress2 { get; set; }
        public string? Icity { get; set; }
        public string? Istate { get; set; }
        public string? Izip { get; set; }
        public string? Iphone { get; set; }
        public string? Iphone2 { get; set; }
        public string? Insured { get; set; }
        public string? Claimant { get; set; }
        public string? Contact { get; set; }
        public decimal? Deduct { get; set; }
        public string? Claim { get; set; }
        public string? Policy { get; set; }
        public DateTime? Dol { get; set; }
        public string? Source { get; set; }
        public string? Prep { get; set; }
        public DateTime? Edate { get; set; }
        public DateTime? Rdate { get; set; }
        public DateTime? Complete { get; set; }
        public DateTime? Cdate { get; set; }
        public DateTime? SchIn { get; set; }
        public DateTime? SchOut { get; set; }
        public DateTime? TargetOut { get; set; }
        public DateTime? Pord { get; set; }
        public DateTime? Idate { get; set; }
        public string? Mfile { get; set; }
        public decimal? Refinish { get; set; }
        public decimal? Glass { get; set; }
        public decimal? Mechanical { get; set; }
        public decimal? Frame { get; set; }
        public decimal? Body { get; set; }
        public decimal? BodyS { get; set; }
        public decimal? Paint { get; set; }
        public decimal? Paintcap { get; set; }
        public decimal? Epa { get; set; }
        public decimal? Epacap { get; set; }
        public decimal? Supplys { get; set; }
        public decimal? Supplycap { get; set; }
        /// <summary>
        /// The Cost, Income and Hours members share suffixes such as Bl, Rl, Ml, Fl, Gl and Sl. The
        /// type sets no relation between members with the same suffix, and Grandtotal, SubTotal and
        /// TotalCost are stored values rather than sums computed from the parts.
        /// </summary>
        public decimal? CostPartsNw { get; set; }
        public decimal? CostBl { get; set; }
        public decimal? CostRl { get; set; }
        public decimal? CostMl { get; set; }
        public decimal? CostFl { get; set; }
        public decimal? CostGl { get; set; }
        public decimal? CostSl { get; set; }
        public decimal? CostPm { get; set; }
        public decimal? CostCustom { get; set; }
        public decimal? CostSublet { get; set; }
        public decimal? CostSupplies { get; set; }
        public decimal? CostMisc { get; set; }
        public decimal? CostTowing { get; set; }
        public decimal? CostHw { get; set; }
        public decimal? IncomeBl { get; set; }
        public decimal? HoursBl { get; set; }
        public decimal? IncomeRl { get; set; }
        public decimal? HoursRl { get; set; }
        public decimal? IncomeGl { get; set; }
        public decimal? HoursGl { get; set; }
        public decimal? IncomeFl { get; set; }
        public decimal? HoursFl { get; set; }
        public decimal? IncomeSl { get; set; }
        public decimal? HoursSl { get; set; }
        public decimal? IncomeMl { get; set; }
        public decimal? HoursMl { get; set; }
        public decimal? IncomePm { get; set; }
        public decimal? IncomeHw { get; set; }
        public decimal? IncomeSs { get; set; }
        public decimal? IncomeTow { get; set; }
        public decimal? IncomeSublet { get; set; }
        public decimal? Grandtotal { get; set; }
        public decimal? IncomeMisc { get; set; }
        public DateTime? Follow1 { get; set; }
        public DateTime? Follow2 { get; set; }
        public DateTime? Thanks { get; set; }
        public DateTime? Partsneed { get; set; }
        public string? Status { get; set; }
        public string? Notes { get; set; }
        public string? TechBl { get; set; }
        public string? TechRl { get; set; }
        /// <summary>
        /// Priority and the Num counters are short?, so values above 32767 cannot be stored in
        /// them.
        /// </summary>
        public short? Priority { get; set; }
        public decimal? Taxsales { get; set; }
        public decimal? Ntaxsales { get; set; }
        public DateTime? Due { get; set; }
        public decimal? Paid { get; set; }
        public decimal? PartAdj { get; set; }
        public string? Filenum { get; set; }
        public decimal? Adjust { get; set; }
        public string? Memo { get; set; }
        public short? NumParts { get; set; }
        public short? NumOrd { get; set; }
        public short? NumRec { get; set; }
        public short? NumBo { get; set; }
        public short? NumCredit { get; set; }
        public short? NumLate { get; set; }
        public decimal? IncomeEl { get; set; }
        public decimal? IncomeDl { get; set; }
        public decimal? HoursEl { get; set; }
        public decimal? HoursDl { get; set; }
        public decimal? CostEl { get; set; }
        public decimal? CostDl { get; set; }
        /// <summary>
        /// Each tax tier keeps a percentage with Beg and End bounds, and tiers 2 and 3 add a Lvl.
        /// The Ttl totals are stored separately, and nothing here recalculates them from the rates.
        /// </summary>
        public decimal? Tax1Pct { get; set; }
        public decimal? Tax1Beg { get; set; }
        public decimal? Tax1End { get; set; }
        public decimal? Tax2Pct { get; set; }
        public decimal? Tax2Beg { get; set; }
        public decimal? Tax2End { get; set; }
        public short? Tax2Lvl { get; set; }
        public decimal? Tax3Pct { get; set; }
        public decimal? Tax3Beg { get; set; }
        public decimal? Tax3End { get; set; }
        public short? Tax3Lvl { get; set; }
        public decimal? Tax1Ttl { get; set; }
        public decimal? Tax2Ttl { get; set; }
        public decimal? Tax3Ttl { get; set; }
        /// <summary>
        /// Flags such as TaxLabor, Voided, TotalLoss and NonDriveable are byte? rather than bool,
        /// so tests must compare numeric values instead of true or false.
        /// </summary>
        public byte? TaxLabor { get; set; }
        public decimal? Elec { get; set; }
        public decimal? Detail { get; set; }
        public decimal? TotalCost { get; set; }
        public decimal? SubTotal { get; set; }
        public DateTime? DateAssignment { get; set; }
        public DateTime? DateEstContact { get; set; }
        public DateTime? DateEstAppt { get; set; }
        public DateTime? DateTowin { get; set; }
        public DateTime? DateReady { get; set; }
        public DateTime? DatePickup { get; set; }
        public DateTime? DateOrigClosed { get; set; }
        public decimal? Csi { get; set; }
        public short? TargetChanges { get; set; }
        public string? Email { get; set; }
        public string? Iemail { get; set; }
        public string? Rental { get; set; }
        public decimal? IncomePartsNw { get; set; }
        public decimal? IncomePartsLk { get; set; }
        public decimal? IncomePartsAm { get; set; }
        public decimal? IncomePartsRc { get; set; }
        public decimal? IncomePartsRm { get; set; }
        public decimal? IncomePartsRh { get; set; }
        public decimal? IncomeStorage { get; set; }
        public decimal? CostPartsLk { get; set; }
        public decimal? CostPartsAm { get; set; }
        public decimal? CostPartsRc { get; set; }
        public decimal? CostPartsRm { get; set; }
        public decimal? CostPartsRh { get; set; }
        public decimal? CostStorage { get; set; }
        public string? TechMl { get; set; }
        public string? TechFl { get; set; }
        public string? TechSl { get; set; }
        public string? TechDl { get; set; }
        public string? TechGl { get; set; }
        public string? TechEl { get; set; }
        public string? Remail { get; set; }
        public string? TechCurrent { get; set; }
        public string? EstSys { get; set; }
        public decimal? St1 { get; set; }
        public decimal? St2 { get; set; }
        public decimal? St3 { get; set; }
        public byte? Flag { get; set; }
        public string? FlagNotes { get; set; }
        public byte? Voided { get; set; }
        public byte? TotalLoss { get; set; }
        public string? Source2 { get; set; }
        public byte? NonDriveable { get; set; }
        public short? RoState { get; set; }
        public short? AssignStatus { get; set; }
        public short? NumImages { get; set; }
        public DateTime? ExportDate { get; set; }
        public string? VehicleMisc { get; set; }
        public string? RentalDesc { get; set; }
        public DateTime? AuthCust { get; set; }
        public DateTime? AuthIns { get; set; }
        public DateTime? RepairStart { get; set; }
        public string? Hat { get; set; }
        public string? LostReason { get; set; }
        public short? BluePrint { get; set; }
        public short? NumSups { get; set; }
        public short? JobClass { get; set; }
        public string? Gender { get; set; }
        public short? Age { get; set; }
        public short? PpcPending { get; set; }
        public short? NumPartsOrders { get; set; }
        public string? Rpdepts { get; set; }
        public string? MileageOut { get; set; }
        public byte? TaxRefinish { get; set; }
        public string? Csr { get; set; }
        public short? NumReallyLate { get; set; }
        public short? NumSublet { get; set; }
        public decimal? IncomeCustom { get; set; }
        public string? Po { get; set; }
        public string? EraRo { get; set; }
        public string? OeId { get; set; }
        public short? InternalStatus { get; set; }
        public byte? WholeSale { get; set; }
        public byte? Drp { get; set; }
        public short? NumToBeOrdered { get; set; }
        public string? FlagNotes2 { get; set; }
        public string? Fname { get; set; }
        public string? Lname { get; set; }
        public DateTime? CustomDate1 { get; set; }
        public DateTime? CustomDate2 { get; set; }
        public DateTime? CustomDate3 { get; set; }
        public DateTime? CustomDate4 { get; set; }
        public byte? ImportedAsSup { get; set; }
        public byte? WebUpdates { get; set; }
        public string? SubDepartment { get; set; }
        public short? Defects { get; set; }
        public short? Delays { get; set; }
        public byte? DeductWaived { get; set; }
        public short? CommMethod { get; set; }
        public string? Sms { get; set; }
        public string? Billingcode { get; set; }
        public string? Mediaset { get; set; }
        public string? RateCalcs { get; set; }
        public int? Errors { get; set; }
        public decimal? Bla { get; set; }
        public decimal? BlaNt { get; set; }
        public int? SchSection { get; set; }
        public string? FfNotes { get; set; }
        public byte? Ttcalc { get; set; }
        public decimal? HoursAl { get; set; }
        public decimal? RateAl { get; set; }
        public decimal? HoursOl1 { get; set; }
        public decimal? RateOl1 { get; set; }
        public decimal? HoursOl2 { get; set; }
        public decimal? RateOl2 { get; set; }
        public int? SvId { get; set; }
        public decimal? IncomeAl { get; set; }
        public decimal? IncomeOl1 { get; set; }
        public decimal? IncomeOl2 { get; set; }
        /// <summary>
        /// A plain nullable date, unlike the BILastUpdate object that CoreReturn and
        /// GenericSvcReturn carry under LastUpdate.
        /// </summary>
        public DateTime? Lastupdate { get; set; }

        /// <summary>
        /// Unlike the columns above, these are non-nullable and start as false on a new instance.
        /// </summary>
        public bool Required { get; set; }
        public bool ChangeAppStatus { get; set; }

        /// <summary>
        /// The status and survey display fields are filled separately from the record columns, and
        /// nothing here ties them to Status or InternalStatus.
        /// </summary>
        public long? SurveyId { get; set; }
        public string? CurrentStatusTitle { get; set; }
        public string? CurrentStatusDescription { get; set; }
        public string? NextStatusCode { get; set; }
        public string? NextStatusTitle { get; set; }
        public string? NextStatusDescription { get; set; }
        /// <summary>
        /// Independent of SurveyId and PendingSurveyLinks; a true value does not ensure either of
        /// them is populated.
        /// </summary>
        public bool DoesStatusHaveSurvey { get; set; }

        /// <summary>
        /// Nothing here requires these two lists to have the same length or order, and both start
        /// null.
        /// </summary>
        public List<string> StatusTitles { get; set; }
        public List<string> StatusCodes { get; set; }
        /// <summary>
        /// Starts empty from the constructor, and each entry is a JobStatus.
        /// </summary>
        public List<JobStatus> PendingSurveyLinks { get; set; }

        public string? RepairLocationName { get; set; }
        public string? RepairLocationAddress { get; set; }

    }
    /// <summary>
    /// Represents the link to a survey that the user has not completed after a status change
    /// </summary>
    public class JobStatus
    {
        /// <summary>
        /// A plain string, like NextStatusCode and the entries of StatusCodes.
        /// </summary>
        public string StatusCode { get; set; }
        public bool HasSurvey { get; set; }
        /// <summary>
        /// HasSurvey and IsSurveyPending are set independently, so readers should test both rather
        /// than infer one from the other.
        /// </summary>
        public bool IsSurveyPending { get; set; }
        /// <summary>
        /// The link and button title have no initializer and are non-nullable in declaration only,
        /// so they are null on a new instance until assigned.
        /// </summary>
        public string SurveyLink { get; set; }
        public string SurveyButtonTitle { get; set; }
    }


}
