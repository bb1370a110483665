/*
 * Computes and stores the fare of the trip held in Props. TaxiMeter calls CalcPrice each lap with
 * the measured km and minutes. CalcPriceAsync turns these into driver, company, tax and client
 * amounts from Gbl.FeeParams, and SetFmtVals refreshes the display distances. Save stamps a new
 * trip with the current driver, vehicle and fee rates, stores it and reloads it into Props.
 */
using System;
using Obtevan.AppLibs;
using Obtevan.AppModel;
using Microsoft.Maui.Controls;

namespace Obtevan.AppLogic;

public class AppTripLogic
{
    public decimal GuestDistance { get; set; } 
    public decimal FactDistance { get; set; } 
    private AppData.AppTripData Data = new();
    public AppTripModelApi Props = new();

    /// <summary>
    /// Unit label for FactDistance and GuestDistance, set by SetFmtVals to "Km" or "Mi".
    /// </summary>
    public string MileKm { get; set; } = "Mi";

    public AppTripLogic()
    {
        Props = new AppTripModelApi();        
    }

    public void Clear()
    {
        Props = new AppTripModelApi();
    }

    // aqui se calcula el precio final
    public async Task CalcPriceAsync(bool end)
    {
        try
        {                    
            // The surcharge is chosen only for trips without a positive id. A trip that has one
            // keeps its stored PriceSurcharge.
            if (Props.id <= 0)
            {
                bool HoliDay = Gbl.FeeParams.HoliDayToday;
                if (!HoliDay) 
                { 
                    TimeOnly bookingTime = new (this.Props.BookingDateTime.Hour, this.Props.BookingDateTime.Minute, this.Props.BookingDateTime.Second);
                    TimeOnly surchargeBegin = TimeOnly.Parse(Gbl.FeeParams.FeeSurchargeBegin);
                    TimeOnly surchargeEnd = TimeOnly.Parse(Gbl.FeeParams.FeeSurchargeEnd);
                    // The window may wrap past midnight: with begin 20:00 and end 06:00, a 22:00
                    // booking matches the first test, 03:00 matches the second, and 12:00 matches
                    // neither.
                    if (bookingTime >= surchargeBegin || bookingTime <= surchargeEnd) { HoliDay = true; }                    
                }
                Props.PriceSurcharge = HoliDay ? Gbl.FeeParams.FeePriceSurcharge : 0;
            }

            decimal secVal = 0;
            decimal secAdd = 0;            
            // FeeOthersX100 is used as a fraction, and only items with IsInSource count. For
            // example, a 1000 extra at 0.2 puts 200 into secVal, which goes to the company's net,
            // and 800 into secAdd, which goes to the driver's net.
            foreach(AppTripPriceOtherModel itm in Props.FeeOthers_)
            {
                if (itm.IsInSource)
                {
                    decimal cal = itm.FeePrice * Props.FeeOthersX100;
                    secVal = secVal + cal;
                    secAdd = secAdd + (itm.FeePrice - cal);
                }
            }
            
            Props.PriceKm = Props.FactKm * Gbl.FeeParams.FeeStServPriceKm;
            Props.PriceTime = Props.FactMin * Gbl.FeeParams.FeeStServPriceMin;

            // Example: 5 km at 1000 plus 10 min at 200 give 7000, and a base of 8000 raises the
            // driver price to 8000. Trips without a positive id use the street base, others the
            // app base.
            Props.PriceDriver = Props.PriceKm + Props.PriceTime;
            decimal PriceBase = (Props.id <= 0 ? Gbl.FeeParams.FeeStServPriceBase : Gbl.FeeParams.FeeAppServPriceBase);
            if (Props.PriceDriver <= PriceBase)
            {
                Props.PriceDriver = PriceBase;
            }

            Props.PriceDrivNet = Props.PriceDriver + Props.PriceSurcharge + Props.PriceDrivTip + Props.PriceDrivBonus + secAdd;

            // The company share is the driver price times FeeCompanyX100 times FeeCompanyFactor.
            // LoadFees resets the factor to 1 when the server fetch fails.
            Props.PriceCompany = (Props.PriceDriver * Gbl.FeeParams.FeeCompanyX100) * (decimal)Gbl.FeeParams.FeeCompanyFactor;
            
            Props.PriceTax = (Props.PriceCompany + Gbl.FeeParams.FeeDispatchPrice) * Gbl.FeeParams.FeeServiceTax;
            
            Props.PriceService = Props.PriceDriver + Props.PriceCompany + Gbl.FeeParams.FeeDispatchPrice + Props.PriceTax;            

            Props.PriceBank = 0;
            Props.PriceClient = Props.PriceService + Props.PriceBank;

            Props.PriceClientDiscount = 0;
            Props.PriceClientNet = Props.PriceClient;
            // The discount is a fraction of PriceClient, so 0.1 on 10000 takes off 1000. The same
            // amount is removed from the company's net below.
            if (Props.FeeDiscountX100 > 0)
            {
                Props.PriceClientDiscount = Props.PriceClient * Props.FeeDiscountX100;
                Props.PriceClientNet = Props.PriceClient - Props.PriceClientDiscount;
            }            
                        
            Props.PriceCompNet = Props.PriceCompany - Props.PriceClientDiscount + secVal;


            // This applies only when ending a trip with a server id. A frozen price, or ending
            // within 0.025 km (25 m) of the stored GPSEnd point, replaces the computed client
            // price with the guest's quoted price; otherwise the metered price stands.
            if (end && Props.id > 0)
            {
                if (Props.PriceFrozen)
                {
                    Props.PriceClientNet = Props.GuestPriceClientNet;
                }
                else
                {
                    Location location = await Geolocation.Default.GetLastKnownLocationAsync();
                    // A null or malformed GPSEnd makes JsonToClass return null, which skips the
                    // distance check.
                    AppLatLonModel LatLon = (AppLatLonModel)await AppLibs.AppMod.JsonToClass(Props.GPSEnd, typeof(AppLatLonModel));
                    if (location != null && LatLon != null)
                    {
                        var km = (decimal)Location.CalculateDistance(new (LatLon.Lat, LatLon.Lng), location,DistanceUnits.Kilometers);                        
                        decimal nearKm = 0.025M;
                        if (km <= nearKm) { Props.PriceClientNet = Props.GuestPriceClientNet; }
                    }
                    
                }
                
            }
            
            
            Props.PriceTotal = Props.PriceClientNet + Props.PriceDrivTip + Props.PriceSurcharge + Props.PriceInterCity + Props.PriceTolls + Props.PriceOthers;
            // DecPre is 0 when the fees disable cents. Both totals then round up to the next 100,
            // so 12,345.2 becomes 12,400.
            if (AppModel.Gbl.DecPre <= 0)
            {
                Props.PriceClientNet = AppModel.Gbl.RoundCeiling(Props.PriceClientNet, 100);
                Props.PriceTotal = AppModel.Gbl.RoundCeiling(Props.PriceTotal, 100);
            }

            await SetFmtVals();
        }
        catch (Exception exc)
        {
            Gbl.LogErrorHttp("AppTripLogic.CalcPriceAsync:" + exc.Message);
        }
    }

    /// <summary>
    /// Stores the measured distance and minutes, then reprices the trip without the end-of-trip
    /// step. Being async void, it returns to the caller before the price is done.
    /// </summary>
    public async void CalcPrice(decimal km, decimal min)
    {
        Props.FactKm = km;
        Props.FactMin = min;
        await CalcPriceAsync(false);
    }

    /// <summary>
    /// When FmtMileKm is off, km are shown as miles by dividing by 1.609, so 16.09 km shows as 10.
    /// </summary>
    public async Task SetFmtVals()
    {
        try
        {
            if (Gbl.FeeParams.FmtMileKm)
            {                
                this.FactDistance = Props.FactKm;
                this.GuestDistance = Props.GuestKm;
                this.MileKm = "Km";
            }
            else
            {                
                this.FactDistance = Props.FactKm / 1.609M;
                this.GuestDistance = Props.GuestKm / 1.609M;
                this.MileKm = "Mi";
            }

            await Task.Run(() =>
            {
                return true;
            });

        }
        catch (Exception exc)
        {
            AppModel.Gbl.LogErrorHttp("AppTripLogic.SetFmtVals:" + exc.Message);
        }
    }
    

    /// <summary>
    /// Returns an empty string on success or the exception message on failure. Props keeps any
    /// properties the stored model lacks.
    /// </summary>
    public async Task<string> Read(string id)
    {
        string resp = "";
        try
        {            
            AppModel.AppTripModel tbl = await Data.Read(id);        
            AppLibs.AppMod.CopyObjectProperties(tbl, Props);
            await SetFmtVals();
        }
        catch (Exception exc)
        {
            Gbl.LogErrorHttp("AppTripLogic.Read:" + exc.Message);
            resp = exc.Message;
        }
        return resp;
    }

    public async Task<string> Save()
    {        
        string resp;
        try
        {
            // A trip counts as new only when it has neither a server id nor a local idInDriver.
            // Only then are driver, vehicle and fee rates copied from Gbl.
            if (Props.id <= 0 && String.IsNullOrEmpty(Props.idInDriver))
            {
                this.Props.OfficeId = Gbl.User.OfficeId;
                this.Props.DriverId = AppModel.Gbl.User.Id;
                this.Props.DriverName = AppModel.Gbl.User.Name;
                this.Props.VehicleTypeId = Gbl.User.VehicleTypeId;
                this.Props.VehicleTypeName = Gbl.User.VehicleTypeName;
                this.Props.VehicleId = Gbl.User.VehicleId;
                this.Props.VehiclePlate = Gbl.User.VehiclePlate;
                this.Props.VehicleBrand = Gbl.User.VehicleBrand;
                this.Props.VehicleModel = Gbl.User.VehicleModel;
                this.Props.VehicleColor = Gbl.User.VehicleColor;

                this.Props.FeeBankX100 = Gbl.FeeParams.FeeBankX100;
                this.Props.FeeCompanyX100 = Gbl.FeeParams.FeeCompanyX100;
                this.Props.FeeDispatchPrice = Gbl.FeeParams.FeeDispatchPrice;
                this.Props.FeeMinPrice = Gbl.FeeParams.FeeStServPriceMin;
                this.Props.FeeKmPrice = Gbl.FeeParams.FeeStServPriceKm;
                // The local key is the current time to the second, used below to read the stored
                // row back.
                this.Props.idInDriver = DateTime.Now.ToString("yyyyMMddHHmmss");
            }
            
            AppTripModel tbl = new();
            AppLibs.AppMod.CopyObjectProperties(Props, tbl);
            tbl.GPSBegin = Props.GPSBegin.ToString();
            tbl.GPSEnd = Props.GPSEnd.ToString();
            resp = await Data.Save(tbl);

            // Reading the saved row back refreshes Props with values set by the data layer. The
            // lookup uses idInDriver until a server id exists.
            if (Props.id <= 0)
            {
                AppTripModel tblD = await Data.Read(Props.idInDriver);
                AppLibs.AppMod.CopyObjectProperties(tblD, Props);
            }
            else
            {
                AppTripModel tblD = await Data.Read(Props.id.ToString());
                AppLibs.AppMod.CopyObjectProperties(tblD, Props);
            }
            
            await SetFmtVals();
        }
        catch (Exception exc)
        {                      
            resp = exc.Message;
            Gbl.LogErrorHttp("AppTripLogic.Save:" + exc.Message);            
        }
        return resp;
    }    

}
