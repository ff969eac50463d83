/*
 * Guest details for a booking. It identifies the guest by guid and id and holds the booked
 * service, contact data with SMS and email notification choices, notes, and optional links to a
 * cart item, an appointment and a user.
 */
using System;

namespace TelleLio.Models.Models
{
    	///<summary>
		///Contains information regarding guests
		///</summary>
    public class BIGuestInformation
    {
	    public Guid GuestGuid { get; set; }
	    public Int64 GuestId { get; set; }
  	    
	    public Int64 ServiceId { get; set; }
	    public String ServiceName { get; set; }
	    
	    public String FirstName { get; set; }
	    
	    public String LastName { get; set; }
	    
	    public String Email { get; set; }
	    
	    public String Phone { get; set; }
	    
	    public String CountryCode { get; set; }
	    
	    public Boolean NotifyBySms { get; set; }
	    
	    public Boolean NotifyByEmail { get; set; }
	    
	    public Int64? CartItemId { get; set; }
	    
	    public Int64? AppointmentId { get; set; }
	    
	    public String Notes { get; set; }
	    
	    public String Removed { get; set; }
	    
	    public Int64? UserId { get; set; }
    }
    
}
