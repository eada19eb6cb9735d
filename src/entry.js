// Derived fields of the truck entry forms (PurchaseEntry, SaleEntry), by the rules of
// PurchaseEntryEdit.CalculateValues (SaleEntry's final amount by its save's rule), with weights in kg. Elements are found by server ID.
(function () {
function el(id) { return document.querySelector('[id$="_' + id + '"],[id="' + id + '"]'); }
function num(id) { var e = el(id); return e ? parseFloat(String(e.value).replace(/,/g, '')) || 0 : 0; }
function put(id, v) { var e = el(id); if (e) e.value = v; }
function rnd(x) { // Math.Round of .NET: halves to even
    x = +x.toFixed(6); var f = Math.floor(x), d = +(x - f).toFixed(6);
    return d > 0.5 || (d == 0.5 && f % 2) ? f + 1 : f;
}

window.calculateKantaDeduction = function () {
    var gross = num('txtTruckGrossWeight'), bags = num('txtTotalBags');
    var billJ = num('txtJootBags') + (num('txtBuyJootRate') == 0 ? num('txtBuyJootQty') : 0);
    var billP = num('txtPlasticBags') + (num('txtBuyPlasticRate') == 0 ? num('txtBuyPlasticQty') : 0);
    var t = el('ddlPartyType'), type = t ? t.value.toUpperCase() : '';
    var price = type == 'FARMER' ? 0.7 : type == 'TRADER' ? 0.6 : 0.58;
    var bardana = rnd(billJ * price + billP * 0.2);
    var dKg = 60, dAmt = 100;
    if (gross > 0 && gross <= 4000) { dKg = 20; dAmt = 50; }
    else if (gross > 4000 && gross <= 8000) { dKg = 40; dAmt = 70; }
    put('txtGrossQuintal', (gross / 100).toFixed(2));
    put('txtBardanaDed', bardana);
    put('txtDharmkata', dKg);
    put('txtDharmkataAmt', dAmt.toFixed(2));
    var lbl = el('lblTotalDeductionKg');
    if (lbl) lbl.textContent = 'Total Weight Deduction: ' + (bardana + dKg) + ' Kg';
    var fin = gross - bardana - dKg;
    put('txtFinalWeight', fin.toFixed(2));
    if (bags > 0) put('txtAvgWeightPerBag', (fin / bags).toFixed(2));
    calculateGlobalCharges();
};

window.calculateGlobalCharges = function () {
    var bags = 0, kg = 0, amt = 0, g = el('gvProducts');
    if (g && g.rows.length > 1) {
        var col = {};
        [].forEach.call(g.rows[0].cells, function (c, i) {
            var h = c.textContent;
            if (/bag/i.test(h)) col.b = i; else if (/weight/i.test(h)) col.w = i; else if (/amount/i.test(h)) col.a = i;
        });
        var v = function (r, i) { var c = r.cells[i]; return c ? parseFloat(c.textContent.replace(/,/g, '')) || 0 : 0; };
        for (var i = 1; i < g.rows.length; i++) {
            var r = g.rows[i];
            bags += v(r, col.b); kg += v(r, col.w); amt += v(r, col.a);
        }
    }
    put('txtGridSummaryBags', bags);
    put('txtGrossWeightKg', kg.toFixed(2));
    put('txtGrossAmount', amt.toFixed(2));
    put('txtNetAmount', amt.toFixed(2));
    var hr = el('txtHamaliRate'), br = el('txtBrokerage');
    var ham = num('txtTotalBags') * (hr && hr.value.trim() != '' && !isNaN(hr.value) ? +hr.value : 4);
    put('txtHamali', rnd(ham).toFixed(2));
    var brok = num('txtFinalWeight') / 100 * (br && br.value.trim() != '' && !isNaN(br.value) ? +br.value : 3);
    put('txtBrokerageAmt', rnd(brok).toFixed(2));
    var buy = num('txtBuyJootQty') * num('txtBuyJootRate') + num('txtBuyPlasticQty') * num('txtBuyPlasticRate');
    put('txtBuyBagsTotalAmt', buy.toFixed(2));
    var fin = amt - (ham + num('txtDharmkataAmt') - brok) - num('txtAdvance') + buy;
    if (fin > 0) fin = rnd(fin);
    if (/SaleEntry/i.test(location.pathname)) // SaleEntry's save works its final amount out again, thus
        fin = amt - num('txtHamali') - num('txtDharmkataAmt') - num('txtMoistureAmt') - num('txtDiscountAmt') - num('txtAdvance') - num('txtBrokerageAmt') + buy;
    put('txtFinalAmount', fin > 0 ? fin.toFixed(2) : '0.00');
};

window.triggerAutoWeightAllocation = function () {
    var avg = num('txtAvgWeightPerBag');
    if (avg > 0) put('txtGridWeight', (num('txtGridBags') * avg).toFixed(2));
};

document.addEventListener('input', function (e) {
    var id = e.target.id || '';
    if (/(txtGridBags|txtAvgWeightPerBag)$/.test(id)) triggerAutoWeightAllocation();
    else if (/(TotalBags|TruckGrossWeight|PartyType|JootBags|PlasticBags|Buy(Joot|Plastic)(Qty|Rate)|HamaliRate|Brokerage|Advance|MoistureAmt|DiscountAmt)$/.test(id)) calculateKantaDeduction();
});
})();
