/*
 * One line item with a sequence number, type and service codes, modifiers, a service date or
 * period, place and quantity; Sequence reads 0 when absent.
 */
using System;
using System.Collections.Generic;

namespace MobileHR.Data.Model
{
    public class ExplanationOfBenefitItem : BackboneElement
    {
        public int Sequence { get; set; }
        public Coding Type { get; set; }
        public Coding Service { get; set; }
        public List<Coding> ServiceModifier { get; set; }
        public DateTime? ServicedDate { get; set; }
        public Period ServicedPeriod { get; set; }
        public Coding Place { get; set; }
        public SimpleQuantity Quantity { get; set; }
    }
}
