/*
 * Combines a user and a bike into a device environment and derives physical values from them:
 * total weight, wheel circumference from the bike's perimeter, and the selected gear's ratio. Each
 * getter reads the two objects at call time, so later changes to them show up immediately.
 */
using alroVel.User;
using alroVel.User.Bike;
using System;

namespace alroVel.Device
{
    public class dravivioDeviceUserDefinedEnvironment : dravivioIDeviceEnvironment
    {
        // members
        private dravivioBike bike;
        private dravivioUser user;


        // constructor
        public dravivioDeviceUserDefinedEnvironment(dravivioUser user, dravivioBike bike)
        {
            // Both are required here so the getters below can use them without null checks.
            if (user == null || bike == null)
            {
                throw new InvalidOperationException("cannot create environment -> missig parameter");
            }
            this.user = user;
            this.bike = bike;
        }

        // properties
        public dravivioUser User
        {
            get { return user; }
        }
        public dravivioBike Bike
        {
            get { return bike; }
        }

        /// <summary>
        /// get sum of bike and rider weight in kg
        /// </summary>
        public double Weight
        {
            get { return user.Weight + bike.Weight; }
        }

        /// <summary>
        /// get the circumference of the wheel in m
        /// </summary>
        public double Circumference
        {
            get { return bike.Perimeter; }
        }

        public double GearRatio
        {
            // Follows the gear selected at the moment of the call.
            get { return bike.Gears.SelectedGear.GearRatio; }
        }


    }
}
