// The monitor page (index.html and indexDevApp.html): IP ranges, pool sets, miners, firmware,
// warning switches, remote setting and the IP report, through the program's api and IpHub.
var page = `
  <h1>Monitor</h1>

  <section>
    <h2>IP ranges</h2>
    <table id="ipTable"></table>
    <button id="ipAdd">Add</button> <button id="ipLoad">Load</button> <button id="ipSave">Save</button>
    <span class="result" id="ipResult"></span>
  </section>

  <section>
    <h2>Pool sets</h2>
    <table id="poolTable"></table>
    <button id="poolAdd">Add</button> <button id="poolLoad">Load</button> <button id="poolSave">Save</button>
    <span class="result" id="poolResult"></span>
  </section>

  <section>
    <h2>Miners</h2>
    <button id="scan">Scan the selected ranges</button>
    <span class="result" id="scanResult"></span>
    <table id="minerTable"></table>
    <p>
      Coin <select id="coin"></select>
      Pool 1 <select id="p1suff"></select> Pool 2 <select id="p2suff"></select> Pool 3 <select id="p3suff"></select>
      <button id="configure">Configure pools</button>
      <button id="reboot">Reboot</button> <button id="reset">Reset</button>
    </p>
    <p>
      Firmware <select id="upgradeFile"></select>
      <label><input type="checkbox" id="keepsetting" checked> keep settings</label>
      Type <select id="upgradeType"><option value="">miner</option><option value="power">power</option></select>
      <button id="upgrade">Upgrade</button>
    </p>
    <span class="result" id="minerResult"></span>
  </section>

  <section>
    <h2>Firmware files</h2>
    <input type="file" id="firmwareFile" multiple> <button id="firmwareUpload">Upload</button>
    <span class="result" id="firmwareResult"></span>
    <table id="firmwareTable"></table>
  </section>

  <section>
    <h2>Warning switches</h2>
    <div id="warningList"></div>
    <button id="warningSave">Save</button> <span class="result" id="warningResult"></span>
  </section>

  <section>
    <h2>Remote setting</h2>
    Miner <input id="remoteAddr"> User <input id="remoteUser"> Password <input id="remotePwd" type="password">
    <button id="remoteSend">Send</button>
    <pre class="result" id="remoteResult"></pre>
  </section>

  <section>
    <h2>IP report</h2>
    <button id="listen">Listen</button> <button id="close">Close</button> <span class="result" id="reportResult"></span>
    <table id="reportTable"><tr><th>IP</th><th>MAC</th></tr></table>
    <h3>IP setter</h3>
    <button id="setterLoad">Load</button>
    Netmask <input id="aimNetmask" value="255.255.255.0"> Gateway <input id="aimGateway"> DNS <input id="aimDns">
    <table id="setterTable"></table>
    <button id="setterSet">Set the selected</button> <span class="result" id="setterResult"></span>
  </section>
`;

var ipCols = ['Block', 'Start', 'End'];
var poolCols = ['Coin', 'Pool1', 'Worker1', 'Pwd1', 'Pool2', 'Worker2', 'Pwd2', 'Pool3', 'Worker3', 'Pwd3'];
var minerCols = ['IP', 'Status', 'Type', 'Mac', 'Position', 'Version', 'HashrateAvgUnit', 'Hashrate5SUnit', 'Hashrate5S_A_Unit',
    'Hashrate5S_B_Unit', 'Hashrate5S_C_Unit', 'Temp', 'Temp2', 'Temp3', 'FanSpeed', 'FanSpeed2', 'Pool1', 'Worker1', 'Elapsed'];
var miners = {};

function api(method, path, data) {
    return $.ajax({ url: '/api/' + path, type: method, contentType: 'application/json', dataType: 'json',
        data: data === undefined ? undefined : JSON.stringify(data) });
}

function show(id, text) {
    $('#' + id).text(typeof text === 'string' ? text : JSON.stringify(text));
}

// An editable table: a Selected checkbox and one input per column.
function editRows(table, cols, rows) {
    $(table).html('<tr><th>Selected</th>' + cols.map(function (c) { return '<th>' + c + '</th>'; }).join('') + '</tr>');
    rows.forEach(function (row) { addRow(table, cols, row); });
}

function addRow(table, cols, row) {
    var tr = $('<tr><td><input type="checkbox" class="sel"></td></tr>').appendTo(table);
    tr.find('.sel').prop('checked', row.Selected !== false);
    cols.forEach(function (c) { $('<td><input></td>').appendTo(tr).find('input').attr('name', c).val(row[c]); });
}

function readRows(table) {
    return $(table).find('tr:has(td)').map(function () {
        var row = { Selected: $(this).find('.sel').prop('checked') };
        $(this).find('input[name]').each(function () { row[this.name] = this.value; });
        return row;
    }).get();
}

function loadIp() { api('GET', 'IP').done(function (list) { editRows('#ipTable', ipCols, list); }); }

function loadPool() {
    api('GET', 'Pool').done(function (list) {
        editRows('#poolTable', poolCols, list);
        $('#coin').html(list.map(function (p) { return '<option>' + p.Coin + '</option>'; }).join(''));
    });
}

function loadFirmware() {
    api('GET', 'Firmware').done(function (firm) {
        var list = firm && firm.list || [];
        $('#upgradeFile').html(list.map(function (f) { return '<option>' + f.filename + '</option>'; }).join(''));
        $('#firmwareTable').html(list.map(function (f) {
            return '<tr><td>' + f.filename + '</td><td>' + f.type + '</td><td><button class="del" data-name="' + f.filename + '">Delete</button></td></tr>';
        }).join(''));
    });
}

function loadWarning() {
    api('GET', 'WarningStatus').done(function (list) {
        $('#warningList').html((list || []).map(function (w) {
            return '<label><input type="checkbox" name="' + w.Name + '"' + (w.Status ? ' checked' : '') + '> ' + w.Name + '</label> ';
        }).join(''));
    });
}

function loadSetter() {
    api('GET', 'IPSetterInit').done(function (list) {
        editRows('#setterTable', ['IP', 'Mac', 'AimIp'], list.map(function (m) { m.AimIp = m.AimIp || m.IP; return m; }));
    });
}

function showMiner(m) {
    miners[m.IP] = m;
    var tr = $('#minerTable tr[data-ip="' + m.IP + '"]');
    if (!tr.length)
        tr = $('<tr>').attr('data-ip', m.IP).appendTo('#minerTable');
    tr.html('<td><input type="checkbox" class="sel" checked></td>' + minerCols.map(function (c) { return '<td>' + (m[c] == null ? '' : m[c]) + '</td>'; }).join(''));
}

function selectedMiners() {
    return $('#minerTable tr[data-ip]').filter(function () { return $(this).find('.sel').prop('checked'); })
        .map(function () { return miners[$(this).attr('data-ip')]; }).get();
}

// Posts body(miner) for each selected miner and shows each answer.
function eachMiner(path, body) {
    var list = selectedMiners();
    show('minerResult', list.length ? path + '...' : 'no miner selected');
    var answers = [];
    list.forEach(function (m) {
        api('POST', path, body(m)).always(function (answer) {
            answers.push(m.IP + ': ' + (answer && answer.Status !== undefined ? answer.Status : JSON.stringify(answer)));
            show('minerResult', answers.join('\n'));
        });
    });
}

$(function () {
    $('body').html(page);
    $('#minerTable').html('<tr><th>Selected</th>' + minerCols.map(function (c) { return '<th>' + c + '</th>'; }).join('') + '</tr>');
    $('#p1suff, #p2suff, #p3suff').html('<option>none</option><option>ip</option><option>keep</option>');
    loadIp(); loadPool(); loadFirmware(); loadWarning(); loadSetter();

    $('#ipAdd').click(function () { addRow('#ipTable', ipCols, {}); });
    $('#ipLoad').click(loadIp);
    $('#ipSave').click(function () { api('POST', 'IP', { data: readRows('#ipTable') }).done(function (r) { show('ipResult', r); }); });
    $('#poolAdd').click(function () { addRow('#poolTable', poolCols, {}); });
    $('#poolLoad').click(loadPool);
    $('#poolSave').click(function () {
        api('POST', 'Pool', { data: readRows('#poolTable') }).done(function (r) { show('poolResult', r); loadPool(); });
    });

    $('#scan').click(function () {
        var ips = [];
        readRows('#ipTable').filter(function (r) { return r.Selected; }).forEach(function (r) {
            for (var i = parseInt(r.Start, 10); i <= parseInt(r.End, 10); i++)
                ips.push(r.Block + '.' + i);
        });
        var done = 0;
        show('scanResult', 'scanning ' + ips.length);
        ips.forEach(function (ip) {
            api('GET', 'Miner?ip=' + ip).done(function (m) { if (m.Status !== 'Failed') showMiner(m); })
                .always(function () { show('scanResult', 'scanned ' + (++done) + ' of ' + ips.length); });
        });
    });
    $('#configure').click(function () {
        eachMiner('ConfigMiner', function (m) {
            return { data: m, coin: $('#coin').val(), p1suff: $('#p1suff').val(), p2suff: $('#p2suff').val(), p3suff: $('#p3suff').val() };
        });
    });
    $('#reboot').click(function () { eachMiner('RebootMiner', function (m) { return { data: m }; }); });
    $('#reset').click(function () { eachMiner('ResetMiner', function (m) { return { data: m }; }); });
    $('#upgrade').click(function () {
        eachMiner('UpgradeMiner', function (m) {
            return { data: m, filename: $('#upgradeFile').val() || '', keepsetting: $('#keepsetting').prop('checked'), type: $('#upgradeType').val() };
        });
    });

    $('#firmwareUpload').click(function () {
        var form = new FormData();
        $.each($('#firmwareFile')[0].files, function (i, f) { form.append('file' + i, f, f.name); });
        $.ajax({ url: '/api/Firmware', type: 'POST', data: form, processData: false, contentType: false, dataType: 'json' })
            .done(function (r) { show('firmwareResult', r); loadFirmware(); });
    });
    $('#firmwareTable').on('click', '.del', function () {
        api('DELETE', 'Firmware?name=' + encodeURIComponent($(this).data('name'))).done(function (r) { show('firmwareResult', r); loadFirmware(); });
    });

    $('#warningSave').click(function () {
        var list = $('#warningList input').map(function () { return { Name: this.name, Status: this.checked }; }).get();
        api('POST', 'WarningStatus', { data: list }).done(function (r) { show('warningResult', r); });
    });

    $('#remoteSend').click(function () {
        api('POST', 'RemoteSetting', { data: { addr: $('#remoteAddr').val(), user: $('#remoteUser').val(), pwd: $('#remotePwd').val() } })
            .done(function (r) { show('remoteResult', r === '' ? '(no answer)' : r); });
    });

    var connection = $.hubConnection();
    var hub = connection.createHubProxy('ipHub');
    hub.on('broadcastMessage', function (ip, mac) {
        $('<tr>').append($('<td>').text(ip), $('<td>').text(mac)).appendTo('#reportTable');
        loadSetter();
    });
    var started = connection.start({ transport: 'longPolling' });
    $('#listen').click(function () { started.then(function () { return hub.invoke('Listen'); }).done(function () { show('reportResult', 'listening'); }); });
    $('#close').click(function () { started.then(function () { return hub.invoke('Close'); }).done(function () { show('reportResult', 'closed'); }); });
    $('#setterLoad').click(loadSetter);
    $('#setterSet').click(function () {
        var list = readRows('#setterTable').filter(function (r) { return r.Selected; }).map(function (r) {
            return { IP: r.IP, Mac: r.Mac, AimIp: r.AimIp, AimNetmask: $('#aimNetmask').val(), AimGateway: $('#aimGateway').val(), AimDnsServer: $('#aimDns').val() };
        });
        api('POST', 'IPSetterInit', { data: list }).done(function (r) {
            show('setterResult', r.map(function (m) { return m.IP + ' -> ' + m.AimIp + ': ' + m.Status; }).join('\n'));
        });
    });
});
