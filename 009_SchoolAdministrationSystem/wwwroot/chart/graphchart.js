// Draws a route's answer ({label: number, ...}) as a Chart.js chart in a modal body.
var graphChart = {
    // init(buttonId, type): a click on the button (which opens its data-bs-target modal) draws
    // the answer of its data-action in that modal's body.
    init(id, type) {
        const button = document.getElementById(id);
        if (button) button.addEventListener('click', () => graphChart.draw(button, type, document.querySelector(button.dataset.bsTarget + ' .modal-body')));
    },

    // onclickInt(modalId, buttonId, type, bodyId = 'statsModalBody'): opens the modal and draws
    // the answer of the button's data-action in the body.
    onclickInt(modalId, id, type, bodyId) {
        bootstrap.Modal.getOrCreateInstance(document.getElementById(modalId)).show();
        graphChart.draw(document.getElementById(id), type, document.getElementById(bodyId || 'statsModalBody'));
    },

    async draw(button, type, body) {
        const r = await send(button, new FormData());
        body.querySelectorAll('canvas').forEach(x => { Chart.getChart(x)?.destroy(); x.remove(); });
        const canvas = body.appendChild(document.createElement('canvas'));
        if (!r.status) return alert(r.message);
        new Chart(canvas, { type: type, data: { labels: Object.keys(r.data), datasets: [{ label: button.textContent.trim(), data: Object.values(r.data) }] } });
    }
};
