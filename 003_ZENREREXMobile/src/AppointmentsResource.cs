/*
 * An appointment resource that can be named as an appointment participant: through the interface
 * it reports the Resource type and its Guid, falling back to Guid.Empty when the Guid is null.
 */
using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
    ///<summary>Represents an appointment resource.</summary>
    public class AppointmentsResource : ObjectWithImageBase, IAppointmentParticipant
    {
        public string Name { get; set; }

        [IgnoreDataMember]
        AppointmentParticipantTypes IAppointmentParticipant.Type => AppointmentParticipantTypes.Resource;

        [IgnoreDataMember]
        Guid IAppointmentParticipant.Guid => Guid ?? System.Guid.Empty;

        public override string ToString()
        {
            return Core.Text.Trim(Name);
        }
    }
}
