// The check-list picker of SelectNextStepZTree.aspx and SelectAllUsersZtree.aspx: the tree that url
// answers to the posted data, its groups with their users; the checked users go back to the opener's
// PerformersJSON as "step*userId*userName+…,…". empty: the text shown for an empty tree.
var all = [];
function picker(url, data, empty) {
    var x = new XMLHttpRequest();
    x.open('POST', url, true);
    x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    x.onload = function () {
        all = JSON.parse(x.responseText || '[]');
        var ids = all.map(function (n) { return n.id; }), html = '';
        all.forEach(function (g, i) {
            if (ids.indexOf(g.pId) >= 0) return;
            html += '<li><label><input type="checkbox" onclick="checkAll(this,' + i + ')" /> <b>' + esc(g.name) + '</b></label><ul>';
            all.forEach(function (u, j) { if (u.pId == g.id) html += '<li><label><input type="checkbox" value="' + j + '" data-group="' + i + '" /> ' + esc(u.name) + '</label></li>'; });
            html += '</ul></li>';
        });
        document.getElementById('tree').innerHTML = html ? '<ul>' + html + '</ul>' : empty;
    };
    x.send(data);
}
function esc(s) { return String(s).replace(/&/g, '&amp;').replace(/</g, '&lt;'); }
function checkAll(box, i) { [].forEach.call(document.querySelectorAll('[data-group="' + i + '"]'), function (c) { c.checked = box.checked; }); }
function choose() {
    var groups = {};
    [].forEach.call(document.querySelectorAll('[data-group]:checked'), function (c) {
        var u = all[c.value];
        (groups[u.pId] = groups[u.pId] || []).push(u.pId + '*' + u.id + '*' + u.name);
    });
    var value = Object.keys(groups).map(function (g) { return groups[g].join('+'); }).join(',');
    document.getElementById('PerformersJSON').value = value;
    if (window.opener && !window.opener.closed && window.opener.document.getElementById('PerformersJSON')) {
        window.opener.document.getElementById('PerformersJSON').value = value;
        window.close();
    }
}
