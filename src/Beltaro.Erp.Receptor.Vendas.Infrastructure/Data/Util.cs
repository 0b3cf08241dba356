/*
 * Converts yyyyMMdd text to a DateTime without throwing.
 */
using System;
using System.Globalization;

namespace Beltaro.Erp.Receptor.Vendas.Infrastructure.Data;

public static class Util
{
    public static bool StringToDateTime(string data_, out DateTime dateTime_)
    {
        CultureInfo cultureInfo = CultureInfo.CreateSpecificCulture("pt-BR");
        DateTimeStyles dtStyle = DateTimeStyles.None;
        dateTime_ = DateTime.MinValue;

        // The input must be exactly eight characters. It is rebuilt as dd/MM/yyyy so the pt-BR
        // culture reads the day first. Blank input, any other length or an invalid date returns
        // false.
        if (!string.IsNullOrWhiteSpace(data_) && data_.Length == 8
            && DateTime.TryParse(data_.Substring(6, 2) + "/" + data_.Substring(4, 2) + "/" + data_.Substring(0, 4), cultureInfo, dtStyle, out dateTime_))
        {
            return true;
        }

        return false;
    }
}
