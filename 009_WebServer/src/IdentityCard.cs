/*
 * Handles ID-card reads at a door. The PersonCode from the card is looked up as an employee, the
 * found row is attached to the read data, and the read is queued for saving through the base
 * class. Ack is always set and no relay is chosen.
 */
using System;
using System.Collections;

namespace WebServer
{
    public class IdentityCard : TBaseCode
    {
        private Mediator mediator;
        public IdentityCard(Mediator mediator) : base(mediator) {
            this.mediator = mediator;
        }
        public override void OnInsertCode(RCodeData data, out byte relay,
            out bool OpenDoor, out bool Ack, ref UInt32 EventIndex, string json = null)
        {
            byte event_ = data.Event;
            string sex = data.Sex;
            string Name = data.Name;
            DateTime BirthDay = data.BirthDay;
            string Address = data.Address;
            string PersonCode = data.PersonCode;

            relay = 0;
            Ack = true;

            Hashtable emp = mediator.GetEmpPersonCode(PersonCode.ToString());
            OpenDoor = emp.Count > 0;
            // The background saver builds the event's employee fields from this row.
            data.emp = emp;
            // OpenDoor ends up as the result of queueing the event, so it is false only when the
            // save queue is full.
            OpenDoor = OnSaveEvent(data, ref EventIndex, json);
        }
    }
}
